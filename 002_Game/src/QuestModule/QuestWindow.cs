/*
 * View for the quest window. It exposes the container for quest buttons and a button provider
 * addressed by string keys, and fills the customer and quest text. It parents pooled resource rows
 * under the task or reward container and switches the button group's state. Interactors drive
 * every change; the window holds no quest rules.
 */
using Game.UI;
using Game.Utils.MonoState.Core;
using TMPro;
using UIService;
using UnityEngine;
using UnityEngine.UI;

namespace Game.QuestModule
{
    public class QuestWindow : UISimpleWindow
    {
        public Transform QuestButtonsContainer => questButtonsContainer;
        public IButtonsProvider ButtonsProvider => buttonsProvider;
        
        /// <summary>
        /// Buttons are addressed by the keys below: the selection interactor subscribes close, and
        /// the info interactor subscribes apply and claim.
        /// </summary>
        [SerializeField] private ButtonsProvider buttonsProvider;
        
        [SerializeField] private Transform questButtonsContainer;
        [SerializeField] private MonoStateGroup applyButtonState;
        
        public const string ApplyButtonKey = "apply";
        public const string CloseButtonKey = "close";
        public const string ClaimButtonKey = "claim";
        
        //Customer
        [Header("Customer Info")]
        [SerializeField] private TextMeshProUGUI customerName;
        [SerializeField] private TextMeshProUGUI activityField;
        [SerializeField] private TextMeshProUGUI relationship;
        [SerializeField] private Image avatar;
        
        //Quest
        [Header("Quest Info")]
        [SerializeField] private Transform taskContainer;
        [SerializeField] private Transform rewardContainer;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private TextMeshProUGUI timeValue;

        public void SetQuestInfo(QuestInfoProtocol protocol)
        {
            customerName.text = protocol.CustomerName;
            activityField.text = protocol.Industry;
            avatar.sprite = protocol.Avatar;
            description.text = protocol.QuestDescription;
        }

        public void SetReward(QuestResourceView resourceView)
        {
            // Passing false makes the row take the container's local layout instead of keeping its
            // world position; SetTask does the same for tasks.
            resourceView.transform.SetParent(rewardContainer, false);
        }
        
        public void SetTask(QuestResourceView resourceView)
        {
            resourceView.transform.SetParent(taskContainer, false);
        }
        
        public void UpdateTime(string time)
        {
            // Receives text already formatted by the caller, such as 26:05.
            timeValue.text = time;
        }

        //apply, in progress, claim, complete, failed
        public void SetQuestState(int state)
        {
            // Indices follow the order noted above: 0 apply, 1 in progress, 2 claim, 3 complete, 4
            // failed.
            applyButtonState.State = state;
        }
    }
}
