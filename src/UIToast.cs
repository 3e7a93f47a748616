/*
 * Shows game notifications one at a time in a single toast view. Training, mission and healing
 * events published through EventPublisher become UIToastEvent records, with title and message
 * localized when created. Each record is shown at once if nothing is on screen and nothing is
 * waiting, and is queued otherwise. ShowMessage fills the labels and plays one reusable DOTween
 * sequence, whose completion calls NextMessage to return the record to the pool and show the next
 * one or hide the view. currentEvent is non-null exactly while a toast is playing.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class UIToast : MonoBehaviour, EventPublisher.Listener {
    public float startOffset;
    public float endOffset;
    public float toastDisplayTime = 2f;
    public float toastInterval = 0.5f;
    public float toastTweenTime = 1f;
    public float toastFadeTime = 1f;
    public GameObject toastView;
    public Transform anchor;
    /// <summary>
    /// Derives from IntrusiveListNode so it can be held directly by the messageQueue and pool
    /// queues below; the index field set in Awake comes from that base.
    /// </summary>
    public class UIToastEvent : IntrusiveListNode<UIToastEvent> {
        public ToastMessage toastParams;
        public Character boxer;
        public string localizedMessage;
        public string localizedTittle;
        public UIToastEvent() {
            toastParams = null;
            boxer = null;
        }
        public UIToastEvent(Character c, ToastMessage m) {
            toastParams = m;
            boxer = c;
        }
    }

    IntrusiveQueue<UIToastEvent> messageQueue;
    IntrusiveQueue<UIToastEvent> pool;
    Sequence toastTween;
    UIToastEvent currentEvent;

    List<ToastMessage> messages;
    static UIToast instance;

    /// <summary>
    /// Finds the GameObject named "UIToast" by name on first use and caches its component.
    /// OnDestroy clears the cache so a later lookup finds a fresh one.
    /// </summary>
    static UIToast _instance {
        get {
            if (instance == null)
                instance = GameObject.Find("UIToast").GetComponent<UIToast>();
            return instance;
        }
    }

    void Awake() {
        messageQueue = new IntrusiveQueue<UIToastEvent>();
        pool = new IntrusiveQueue<UIToastEvent>();
        // Prefills the pool with five events (index 0 to 4); CreateEvent allocates a new one when
        // the pool yields null.
        for (int i = 0; i < 5; ++i) {
            UIToastEvent ev = new UIToastEvent();
            ev.index = i;
            pool.Enqueue(ev);
        }

        EventPublisher.Register(this, GameEvent.TRAINING_COMPLETED,
            GameEvent.MISSION_COMPLETED, GameEvent.CHARACTER_HEALED);

        // messages stays null without a GameDatabase, and FindMessage iterates it unguarded.
        if (Singleton<GameDatabase>.Instance != null) {
            messages = Singleton<GameDatabase>.Instance.ToastMessages;
        }
    }

    void OnDestroy() {
        instance = null;
        // Also unregister all
        EventPublisher.Unregister(this);
        if (toastTween != null) {
            DOTween.Kill(toastTween);
            toastTween = null;
        }
    }

    /// <summary>
    /// param[0] is cast with `as`, so a payload of another type reaches the Add methods as null.
    /// </summary>
    public void OnPublisherEvent(GameEvent eventID, params object[] param) {
        if (eventID == GameEvent.TRAINING_COMPLETED) {
            AddTrainingEvent(param[0] as TrainingTask);
        }
        else if (eventID == GameEvent.MISSION_COMPLETED) {
            AddMissionEvent(param[0] as MissionDesc);
        }
        else if (eventID == GameEvent.CHARACTER_HEALED) {
            AddHealedEvent();
        }
    }

    public void AddMissionEvent(MissionDesc mission) {
        var ev = new UIToastEvent(null, FindMessage("missions"));
        ev.localizedTittle = TextManager.GetText(ev.toastParams.title);
        // Sub-text 0 of the mission id fills the first format argument (title) and sub-text 1 the
        // second.
        var text = TextManager.GetSubText(mission.id, 1);
        var title = TextManager.GetSubText(mission.id, 0);
        ev.localizedMessage = TextManager.GetFormattedText(ev.toastParams.message, title, text);
        EnqueueMessage(ev);
    }

    public void AddHealedEvent() {
        var ev = new UIToastEvent(null, FindMessage("injuries"));
        ev.localizedTittle = TextManager.GetText(ev.toastParams.title);
        ev.localizedMessage = TextManager.GetText(ev.toastParams.message);
        EnqueueMessage(ev);
    }

    public void AddTrainingEvent(TrainingTask training) {
        var ev = new UIToastEvent(training.character, FindMessage("trainings"));
        ev.localizedTittle = TextManager.GetText(ev.toastParams.title);
        var text = TextManager.GetText(training.subActivity.activity_id);
        ev.localizedMessage = TextManager.GetFormattedText(ev.toastParams.message, text);
        EnqueueMessage(ev);
    }

    /// <summary>
    /// The link doubles as the context, so OnToastImpression routes on it; title and text are used
    /// as localization keys.
    /// </summary>
    public void EnqueueMessage(string title, string text, string link, float duration = 0f) {
        var ev = _instance.CreateEvent(link, null, new ToastMessage(title, text, link, duration));
        ev.localizedTittle = TextManager.GetText(title);
        ev.localizedMessage = TextManager.GetText(text);
        _instance.EnqueueMessage(ev);
    }

    public void EnqueueMessage(UIToastEvent ev) {
        // A duration of 0 means the default toastDisplayTime.
        if (ev.toastParams.duration == 0f)
            ev.toastParams.duration = toastDisplayTime;
        // Showing immediately only when the queue is also empty keeps FIFO order. For example,
        // while A is showing, B and C are queued and NextMessage shows B, then C.
        if (currentEvent == null && messageQueue.Count == 0) {
            ShowMessage(ev);
        } else {
            messageQueue.Enqueue(ev);
        }
    }

    /// <summary>
    /// Returns the first entry whose context matches, or null; callers read toastParams.title
    /// without a null check.
    /// </summary>
    ToastMessage FindMessage(string ctx) {
        foreach (var m in messages) {
            if (m.context == ctx) {
                return m;
            }
        }
        return null;
    }

    UIToastEvent CreateEvent(string ctx, Character boxer = null, ToastMessage message = null) {
        if (message == null)
            message = FindMessage(ctx);
        var ev = pool.Dequeue();
        if (ev == null) {
            ev = new UIToastEvent();
        }
        ev.toastParams = message;
        ev.boxer = boxer;
        return ev;
    }

    /// <summary>
    /// Clears references so pooled events do not keep a character or message alive.
    /// </summary>
    void RecycleEvent(UIToastEvent ev) {
        ev.boxer = null;
        ev.toastParams = null;
        pool.Enqueue(ev);
    }

    void OnEnable() {
        // NextMessage does not dequeue while the component is disabled, so re-enabling resumes the
        // waiting toasts.
        if (messageQueue != null && messageQueue.Count > 0 && currentEvent == null) {
            ShowMessage(messageQueue.Dequeue());
        }
    }

    /// <summary>
    /// With defaults (interval 0.5, tween 1, fade 1, display 2), the view snaps to from at 0s. The
    /// collider turns on at 0.5s, the view slides to `to` by 1.5s while alpha fades 0 to 1 over 0.5
    /// to 1.5s, holds until 3.5s and slides back by 4.5s.
    /// </summary>
    void BuildSequence() {
        if (toastTween != null) {
            toastTween.Kill();
            toastTween = null;
        }
        toastTween = DOTween.Sequence();
        // Both ends are measured from the anchor's local y, so offsets are relative to it.
        var from = anchor.localPosition.y + startOffset;
        var to = anchor.localPosition.y + endOffset;
        toastTween.Append(toastView.transform.DOLocalMoveY(from, 0f));
        toastTween.AppendInterval(toastInterval);
        toastTween.AppendCallback(()=>{toastView.GetComponent<Collider>().enabled = true;});
        toastTween.Append(toastView.transform.DOLocalMoveY(to, toastTweenTime));
        toastTween.Insert(toastInterval, DOTween.To((value) => {
            toastView.GetComponent<UIPanel>().alpha = value;
        }, 0f, 1f, toastFadeTime));
        toastTween.AppendInterval(toastDisplayTime);
        toastTween.Append(toastView.transform.DOLocalMoveY(from, toastTweenTime));
        toastTween.AppendCallback(()=>{toastView.GetComponent<Collider>().enabled = false;});
        toastTween.OnComplete(NextMessage);
        // Auto-kill off and paused so the same sequence can be restarted for every toast instead
        // of rebuilt.
        toastTween.SetAutoKill(false);
        toastTween.Pause();
        toastTween.SetId("UIToast");
    }

    void ShowMessage(UIToastEvent ev) {
        currentEvent = ev;
        if (toastView.activeSelf == false)
            toastView.SetActive(true);
        var t = toastView.transform;
        UITools.SetLabelText(t, "txt_title", ev.localizedTittle);
        UITools.SetLabelText(t, "txt_message", ev.localizedMessage);
        // Built lazily on the first toast, then rewound with Restart for later ones.
        if (toastTween == null) {
            BuildSequence();
        } else {
            toastTween.Restart(false);
        }
        toastTween.Play();
    }

    void NextMessage() {
        RecycleEvent(currentEvent);
        currentEvent = null;
        // If the object is disabled or inactive, queued toasts wait for OnEnable.
        if (enabled && gameObject.activeSelf) {
            if (messageQueue.Count > 0) {
                ShowMessage(messageQueue.Dequeue());
            } else {
                toastView.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Trainings open the boxer screen for the event's character, and missions open the mission
    /// list; other contexts do nothing. The collider is only enabled during the visible part of the
    /// sequence.
    /// </summary>
    void OnToastImpression() {
        if (currentEvent != null && currentEvent.toastParams.context != null) {
            switch (currentEvent.toastParams.context) {
                case "trainings":
                    MainMenu.GetInstance().GoToBoxers(currentEvent.boxer);
                    break;
                case "missions":
                    MainMenu.GetInstance().GoToMissions();
                    break;
            }
        }
    }
}
