using System;
using System.Collections.Generic;
using BC_Json;

/// <summary>
/// Server messages shown once each in the main menu flow: "mainmenu" placements first, then
/// "announcement" ones. The list is fetched with the game state sync; a shown placement leaves the
/// list and PlacementDialog reports it as viewed.
/// </summary>
public class Placements : Singleton<Placements>
{
	public class Placement
	{
		public string uid;
		public string type;
		public string text;
		public string link;
		public Action onClosedCallback;
	}

	private List<Placement> _pending = new List<Placement>();

	public AsyncCommand RequestContents()
	{
		ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get, "/me/placements");
		cmd.OnComplete += HandleContents;
		return cmd;
	}

	private void HandleContents(AsyncCommand cmd)
	{
		_pending.Clear();
		IList<object> list = cmd.GetJsonList();
		if (list == null)
		{
			return;
		}
		foreach (object item in list)
		{
			JsonObject json = item as JsonObject;
			if (json == null)
			{
				continue;
			}
			Placement placement = new Placement();
			placement.uid = json.ParseString("uid");
			placement.type = json.ParseString("type");
			placement.text = json.ParseString("text");
			placement.link = json.ParseString("link");
			_pending.Add(placement);
		}
	}

	/// <summary>
	/// True when a placement was shown; onClosed runs when its dialog closes.
	/// </summary>
	public static bool ShowMainMenu(Action onClosed)
	{
		return Instance.Show("mainmenu", onClosed);
	}

	public static bool ShowAnnoucement(Action onClosed)
	{
		return Instance.Show("announcement", onClosed);
	}

	private bool Show(string type, Action onClosed)
	{
		Placement placement = _pending.Find(p => p.type == type);
		if (placement == null)
		{
			return false;
		}
		UnityEngine.GameObject dialog = UIManager.Find("dialogs/PlacementDialog");
		if (dialog == null)
		{
			return false;
		}
		_pending.Remove(placement);
		placement.onClosedCallback = onClosed;
		dialog.GetComponent<PlacementDialog>().SetContent(placement);
		return true;
	}
}
