using UnityEngine;

namespace QuestSystem
{
    /// <summary>
    /// The tutorial. It is active while GameManager says so; its first steps (0 and 1) are played
    /// on the first track, the later ones in the garage. Instance always resolves (the tutorial
    /// canvas holds one while the tutorial runs; otherwise a bare one is made), so callers read the
    /// flags without a null check.
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        private static QuestManager instance;

        public static QuestManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<QuestManager>();
                    if (instance == null)
                        instance = new GameObject("QuestManager").AddComponent<QuestManager>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The briefing of the current step.
        /// </summary>
        public QuestPanel QuestBriefPanel;

        /// <summary>
        /// Set by the track's ParticleTraceManager during the trace tutorial.
        /// </summary>
        public ParticleTraceManager ParticleManager;

        public bool IsActiveTutorial
        {
            get { return Singleton<GameManager>.Instance.IsActiveTutorial; }
        }

        public bool IsTraceTutorial
        {
            get { return IsActiveTutorial && Singleton<GameManager>.Instance.CurrentTutorial < 2; }
        }

        /// <summary>
        /// Set by the screens once they are built, so the next step may point at them.
        /// </summary>
        public bool IsReadyTutorial { get; set; }

        /// <summary>
        /// Shows the briefing of the current step.
        /// </summary>
        public void ActivateDialogue()
        {
            if (IsActiveTutorial)
                QuestBriefPanel.Panel.SetActive(true);
        }

        /// <summary>
        /// The upgrade menu has opened: its step is ready and gets its briefing.
        /// </summary>
        public void ActionGarageUpgradeMenu()
        {
            IsReadyTutorial = true;
            ActivateDialogue();
        }
    }
}
