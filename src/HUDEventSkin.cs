using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Tier thresholds and feedback skins come from CSV data via Load; the lookup map is rebuilt after
/// Unity deserializes values because the dictionary itself is not serialized.
/// </summary>
public class HUDEventSkin : ScriptableObject, ISerializationCallbackReceiver
{
    public int weakest = 10;
    public int weak = 30;
    public int strong = 70;
    public int strongest = 90;
    public float criticalMul = 1.2f;

    public enum Events
    {
        Dodge,              //boxer damage skill dodge the hit
        SuperAttack,        //opponent damage skill cancel boxer attack movement
        SuperDefense,       //opponent damage skill cancels boxer defense movement
        CriticalHit,        //critical damage received

        KO,                 //boxer reach 0 hp
        KORecovery,         //boxer uses a ko recovery item to be able to keep fighting
        

        RecoverHp,          //Boxer regenerates hp due to a recovery item
        EndRoundRecoverHp,  //Boxer regenerates hp at the end of the round
        ItemHpRecovery,     //recover hp with item
              

        Damage,             //opponent damage skill
        AttackMovement,     //boxer attack movement launched
        DefenseMovement,    //boxes defense movement launched

        Damage2,            //male hit reaction
        Miss,
        MissDefense

    }

    [Serializable]
    public class FeedbackSkin
    {
        public string ev;
        public string text;
        public Color32 color;
        public int fontSize;
        public float xPos;
        public float startPos;
        public float endPos;
        public float moveDelay;
        public float fadeDelay;
        public float moveTime;
        public float fadeTime;
        public bool off;
		public bool useSign;

        public void FromCSV(SimpleImporter importer)
        {
            ev = importer.GetString(0);
            text = importer.GetString(1);
            fontSize = importer.GetInt(2);
            color = ColorUtils.Hex2Color(importer.GetString(3));
            // Alpha is forced to fully opaque whatever the hex string held.
            color.a = 255;
            startPos = importer.GetFloat(4);
            endPos = importer.GetFloat(5);
            xPos = importer.GetFloat(6);
            moveDelay = importer.GetFloat(7);
            fadeDelay = importer.GetFloat(8);
            moveTime = importer.GetFloat(9);
            fadeTime = importer.GetFloat(10);
			useSign = importer.GetBool(11);
            off = importer.GetBool(12);
        }

    }

    public List<FeedbackSkin> values = new List<FeedbackSkin>();

    private Dictionary<string, FeedbackSkin> skins;

    public void OnAfterDeserialize()
    {
        RebuildMap();
    }

    public void OnBeforeSerialize()
    {
    }

    public FeedbackSkin GetSkin(Events ev)
    {
        // The key is the enum name, so the ev column must spell the enum member exactly; an event
        // with no row throws KeyNotFoundException.
        return skins[ev.ToString()];
    }

    public void Load(string data)
    {       
        SimpleImporter importer = new SimpleImporter(data);
        values.Clear();
        // Skips the first two rows; thresholds are then read from column 1 of the next five rows
        // in fixed order.
        importer.MoveNext();
        importer.MoveNext();

        weakest = importer.GetInt(1);
        importer.MoveNext();

        weak = importer.GetInt(1);
        importer.MoveNext();

        strong = importer.GetInt(1);
        importer.MoveNext();

        strongest = importer.GetInt(1);
        importer.MoveNext();

        criticalMul = importer.GetFloat(1);
        importer.MoveNext();

        // Every row after the header block is one skin; their order is free but ev values must be
        // unique or RebuildMap throws.
        while (importer.MoveNext())
        {
            FeedbackSkin fs = new FeedbackSkin();
            fs.FromCSV(importer);
            values.Add(fs);
        }

        RebuildMap();
    }


    private void RebuildMap()
    {
        skins = new Dictionary<string, FeedbackSkin>();
        foreach (FeedbackSkin fs in values)
        {
            skins.Add(fs.ev, fs);
        }
    }
}
