using System;
using System.Collections.Generic;

/// <summary>
/// An ad placement and the rule for when it may be shown.
/// </summary>
public abstract class AdsTag
{
	public string name;
	public bool rewarded;

	protected AdsTag(string tag, bool rewarded)
	{
		name = tag;
		this.rewarded = rewarded;
	}

	public abstract bool canShow();

	public abstract void consume();

	public virtual void onEvent()
	{
	}

	public virtual bool shouldShownNextTime()
	{
		return canShow();
	}
}

/// <summary>
/// A rewarded placement with an allowance of views that refills after some minutes. Each config
/// band (rate, views, minutes) is picked with probability rate, once per player session.
/// </summary>
public class RechargableTag : AdsTag
{
	class Band
	{
		public float rate;
		public int views;
		public int minutes;
	}

	List<Band> bands = new List<Band>();
	Band band;
	int used;
	DateTime refill = DateTime.MinValue;

	public RechargableTag(string tag, bool rewarded) : base(tag, rewarded)
	{
	}

	public void AddConf(float rate, int views, int minutes)
	{
		Band b = new Band();
		b.rate = rate;
		b.views = views;
		b.minutes = minutes;
		bands.Add(b);
		band = null;
	}

	Band Current
	{
		get
		{
			if (band == null && bands.Count > 0)
			{
				float pick = UnityEngine.Random.value;
				band = bands[bands.Count - 1];
				foreach (Band b in bands)
				{
					if (pick < b.rate)
					{
						band = b;
						break;
					}
					pick -= b.rate;
				}
			}
			return band;
		}
	}

	public override bool canShow()
	{
		Band b = Current;
		if (b == null)
			return false;
		if (used > 0 && ChallengeClient.Now >= refill)
			used = 0;
		return used < b.views;
	}

	public override void consume()
	{
		Band b = Current;
		if (b == null)
			return;
		if (used == 0)
			refill = ChallengeClient.Now.AddMinutes(b.minutes);
		used++;
	}
}

/// <summary>
/// A placement shown on game events (matches): first after firstTime events, then every rate
/// events; spenders get their own pair of values.
/// </summary>
public class EventBasedTag : AdsTag
{
	public int firstTime;
	public int rate;
	public int spenderFirstTime;
	public int spenderRate;
	int first;
	int every;
	int events;

	public EventBasedTag(string tag, bool rewarded) : base(tag, rewarded)
	{
	}

	public void Init(HashSet<string> segments)
	{
		bool spender = segments != null && segments.Contains("spender");
		first = spender ? spenderFirstTime : firstTime;
		every = spender ? spenderRate : rate;
	}

	bool ShowsAt(int count)
	{
		return every > 0 && count >= first && (count - first) % every == 0;
	}

	public override bool canShow()
	{
		return ShowsAt(events);
	}

	public override void consume()
	{
	}

	public override void onEvent()
	{
		events++;
	}

	public override bool shouldShownNextTime()
	{
		return ShowsAt(events + 1);
	}
}
