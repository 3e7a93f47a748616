/*
 * Spawns pooled UI effects on one panel and animates them with DOTween: text that grows and fades,
 * and bonus icons that bounce and then fly to a coin, gem or stat icon. Each sequence's OnComplete
 * hides its object and returns it to a pool keyed by prefab name. When a bonus lands, its
 * BonusAction sends a named message to a target, such as CashPanel.OnCoinsGainAction. The pool is
 * created in Start, so spawning must come after Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class BonusAnimations : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null outside that span.
    /// </summary>
    private static BonusAnimations _instance = null;

    public static BonusAnimations Instance {
        get {
            return _instance;
        }
    }

    public GameObject bonusPrefab;
    public GameObject cashPanel;
    public Transform statsBar;
    public UIPanel panel;

    private Dictionary<string, List<GameObject>> objectsPool;

    public float animDuration = 1.0f;
    public float bounceOffset = 30;
    public float bouncePeriod = 0.25f;
    public int numBounce = 2;

    void Awake() {
        _instance = this;
    }

    public bool HasActiveAnimations {
        get {
            return DOTween.TotalPlayingTweens() > 0;
        }
    }

    void Start() {
        DOTween.Init(true, true).SetCapacity(100,30);
        objectsPool = new Dictionary<string, List<GameObject>>();
    }

    void OnDestroy() {
        // With false, tweens are killed without completing, so pending OnComplete handlers never
        // pool their objects or run their BonusActions.
        DOTween.KillAll(false);
        _instance = null;
    }

    GameObject AllocObject(GameObject prefab) {
        List<GameObject> pool = null;
        if (!objectsPool.TryGetValue(prefab.name, out pool)) {
            pool = new List<GameObject>(5);
            objectsPool.Add(prefab.name, pool);
        }

        // An empty pool makes a new copy; otherwise the last pooled object is popped from the end
        // of the list.
        if (pool.Count == 0) {
            return GameObject.Instantiate(prefab);
        } else {
            GameObject obj = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            return obj;
        }
    }

    GameObject createBonusObject(GameObject prefab, Vector3 startPos) {
        GameObject instObj = AllocObject(prefab);

        // The world position becomes panel-local with z dropped, so the object lies on the panel's
        // plane.
        Vector3 localStarPos = panel.transform.InverseTransformPoint(startPos);
        localStarPos.z = 0;

        instObj.SetActive(true);
        // Instantiate adds a "(Clone)" suffix to copies; restoring the prefab name keeps the name
        // matching the pool key used when OnComplete returns the object.
        instObj.name = prefab.name;
        instObj.transform.parent = panel.transform;
        // Setting parent keeps the world transform, so local scale is reset to one afterwards.
        instObj.transform.localScale = Vector3.one;
        instObj.transform.localPosition = localStarPos;

        return instObj;
    }

    //--- special anims
    public void SpawnCollectBought(GameObject prefab, Vector3 worldPosition) {
        SpawnTextAnim("+1", prefab, worldPosition, Color.red, Color.white);
    }

    /// <summary>
    /// Produces text such as "+3 positions" for 3 or "-1 position" for -1, since {1} is the number
    /// and {0} the localized word; zero takes the else branch and shows "-0" with the singular
    /// word.
    /// </summary>
    public void SpawnPositionChanged(int deltaPos, GameObject prefab, Vector3 worldPosition) {
        if (deltaPos > 0) {
            SpawnTextAnim(string.Format("+{1} {0}",deltaPos>1?TextManager.GetText("TXT_positions"):TextManager.GetText("TXT_position"), deltaPos ), prefab, worldPosition, Color.green, Color.white);
        } else {
            SpawnTextAnim(string.Format("-{1} {0}", deltaPos < -1 ? TextManager.GetText("TXT_positions") : TextManager.GetText("TXT_position"), Mathf.Abs(deltaPos)), prefab, worldPosition, Color.red, Color.white);
        }
    }

    /// <summary>
    /// Scale goes from 1 to 2.5 over 1 s while, from 0.5 s on, the color blends to endColor with
    /// alpha 0, so the text vanishes as the scale ends; then the object is hidden and pooled.
    /// </summary>
    UILabel SpawnTextAnim(string text, GameObject prefab, Vector3 worldPosition, Color startColor, Color endColor) {
        GameObject go = createBonusObject(prefab, worldPosition);

        UILabel label = go.GetComponentInChildren<UILabel>();

        label.color = startColor;
        label.alpha = 1;
        label.text = text;

        endColor.a = 0;
        go.transform.localScale = Vector3.one;

        Sequence anim = DOTween.Sequence();
        anim.Append(go.transform.DOScale(new Vector3(2.5f, 2.5f, 1f), 1f).SetEase(Ease.Linear));
        anim.Insert(0.5f, DOTween.To(() => { return label.color; }, x => { label.color = x; }, endColor, 0.5f).SetEase(Ease.Linear));
        anim.OnComplete(() => {
            go.SetActive(false);
            objectsPool[go.name].Add(go);                
        });
        anim.Play();

        return label;
    }

    //--- bonus anims

    public Sequence SpawnCoinsBonus(int gain, Vector3 startPos, bool play = true) {
        // The icon found under cashPanel is the flight target; on landing, cashPanel gets
        // OnCoinsGainAction carrying gain.
        Transform t = cashPanel.transform.FindChild("coins/img_ico_coins");

        return SpawnBonus("ico_coins", false, startPos, t.position, BonusAction.CreateCreditsGainAction(gain, VirtualCurrency.Type.Coins, cashPanel), play);
    }

    public Sequence SpawnGemsBonus(int gain, Vector3 startPos, bool play = true) {
        Transform t = cashPanel.transform.FindChild("dollars/img_ico_dollars");
        return SpawnBonus("ico_dollars", false, startPos,t.position, BonusAction.CreateCreditsGainAction(gain, VirtualCurrency.Type.Gems, cashPanel), play);
    }

    public Sequence SpawnStatsBonus(string stat, int statGain, Vector3 startPos, bool play = true) {
        // The stat name selects the bar child, its "img_ico_" + stat icon and the sprite from
        // IconMapping.
        Transform t = statsBar.FindChild(stat);
        Transform icon = t.FindChild("img_ico_" + stat);
        string iconName = IconMapping.stats_icons[stat];
        return SpawnBonus(iconName, true, startPos, icon.position, BonusAction.CreateStatGainAction(statGain, stat, statsBar.gameObject), play);
    }

    /// <summary>
    /// Play is called only when play is true, but the sequence is returned either way; on
    /// completion the object is pooled before bonusAction runs.
    /// </summary>
    public Sequence SpawnBonus(string imageName, bool showBackground, Vector3 startPosition, Vector3 targetPos, BonusAction bonusAction, bool play) {
        GameObject go = createBonusObject(bonusPrefab, startPosition);

        GameObject bgObj = go.transform.FindChild("bg").gameObject;
        bgObj.SetActive(showBackground);

        UISprite imageObj = go.transform.FindChild("img").GetComponent<UISprite>();

        imageObj.spriteName = imageName;
        imageObj.MakePixelPerfect();

        Sequence anim = MakeSequence(targetPos, go);
        anim.OnComplete(() => {
            go.GetComponentInChildren<ParticleSystem>().Stop(true);
            go.SetActive(false);
            objectsPool[go.name].Add(go);
            bonusAction.Execute();
        });

        // Clearing first removes particles left over from the object's earlier use from the pool.
        go.GetComponentInChildren<ParticleSystem>().Clear(true);
        go.GetComponentInChildren<ParticleSystem>().Play(true);

        if (play) {
            anim.Play();
        }

        return anim;
    }

    private Sequence MakeSequence(Vector3 targetPos, GameObject go) {
        Vector3 localTargePos = panel.transform.InverseTransformPoint(targetPos);
        Sequence tweenSeq = DOTween.Sequence();

        //bounce
        Tween tween = go.transform.DOLocalMoveY(bounceOffset, bouncePeriod).SetRelative(true).SetEase(Ease.Linear).SetLoops(numBounce, LoopType.Yoyo);
        // Each yoyo loop moves bounceOffset in bouncePeriod: the defaults give up 30 and back down
        // in 0.5 s, then 1 s of flight, 1.5 s in all.
        tweenSeq.Append(tween);

        //move to target
        tween = go.transform.DOLocalMove(localTargePos, animDuration).SetEase(Ease.Linear);

        tweenSeq.Append(tween);
        tweenSeq.timeScale = 1.0f;

        return tweenSeq;
    }

    /// <summary>
    /// Execute sends actionName to actionTarget with this action as the argument, so the receiver
    /// reads actionGain and actionParam from it.
    /// </summary>
    public class BonusAction {
        const string CoinGainAction = "OnCoinsGainAction";
        const string GemsGainAction = "OnGemsGainAction";
        const string StatGainAction = "OnStatGainAction";

        public GameObject actionTarget;
        public string actionName;
        public string actionParam;
        public int actionGain;

        public BonusAction() {
            actionName = null;
            actionTarget = null;
            actionParam = null;
            actionGain = 0;
        }

        public BonusAction(string actName, string actParam, int actValue, GameObject target) {
            actionName = actName;
            actionTarget = target;
            actionParam = actParam;
            actionGain = actValue;
        }

        public virtual void Execute() {
            // A null target makes Execute do nothing; SendMessage with default options expects
            // some component on the target to have that method.
            if (actionTarget != null) {
                actionTarget.SendMessage(actionName, this);
            }
        }

        //--- factories
        static public BonusAction CreateCreditsGainAction(int gain, VirtualCurrency.Type type, GameObject target) {
            BonusAction ret = new BonusAction();
            ret.actionTarget = target;
            ret.actionGain = gain;

            // Only Coins is matched; any other currency type becomes a gems action.
            switch (type) {
                case VirtualCurrency.Type.Coins:
                    ret.actionParam = "coins";
                    ret.actionName = CoinGainAction;
                    break;
                default:
                    ret.actionParam = "gems";
                    ret.actionName = GemsGainAction;
                    break;
            }

            return ret;
        }

        static public BonusAction CreateStatGainAction(int gain, string statName, GameObject target) {
            return new BonusAction(StatGainAction, statName, gain, target);
        }
    }
}
