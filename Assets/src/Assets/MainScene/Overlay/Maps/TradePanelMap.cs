/*
 * Finds by name the objects of the two-sided trade panel inside TradeModal. For each side these
 * are a column, an add-resource row, an accept button, a player name and resource toggles. It also
 * finds the commit and cancel buttons, two status labels and the AI trade status objects. Every
 * lookup except Modal and the two AI status objects is scoped to Panel, so Modal and Panel are
 * found first. The warning and waiting labels are hidden as soon as they are found, so the panel
 * opens without them.
 */
using UnityEngine;

namespace Assets.MainScene.Overlay.Maps
{
    public class TradePanelMap : SettingsUiMap.SelfInitializer
    {
        public TradePanelMap()
        {
            Modal = SafeInit("TradeModal");
            Panel = SafeInit(Modal, "TradePanel");
            LeftTradeColumn = SafeInit(Panel, "LeftTradeColumn");
            RightTradeColumn = SafeInit(Panel, "RightTradeColumn");
            LeftAddTradeRow = SafeInit(Panel,"LeftAddResource");
            RightAddTradeRow = SafeInit(Panel, "RightAddResource");
            LeftAccept = SafeInit(Panel, "LeftAccept");
            RightAccept = SafeInit(Panel, "RightAccept");
            CommitTrade = SafeInit(Panel, "TradeCommitButton");
            CancelTrade = SafeInit(Panel, "SingleTradeCancelButton");
            LeftPlayerName = SafeInit(Panel, "LeftPlayerName");
            RightPlayerName = SafeInit(Panel, "RightPlayerName");
            // On each side, increment maps to the right-hand toggle and decrement to the left-hand
            // one.
            LeftPlayerIncrement = SafeInit(Panel, "Left_ToggleRight");
            LeftPlayerDecrement = SafeInit(Panel, "Left_ToggleLeft");
            RightPlayerIncrement = SafeInit(Panel, "Right_ToggleRight");
            RightPlayerDecrement = SafeInit(Panel, "Right_ToggleLeft");
            WarningLabel = SafeInit(Panel, "NetworkWarningLabel");
            WarningLabel.SetActive(false);
            WaitingAgreementLabel = SafeInit(Panel, "WaitingAgreementLabel");
            WaitingAgreementLabel.SetActive(false);
            // The AI status objects are looked up without a parent, unlike the other parts of the
            // panel.
            LeftAiTradeStatus = SafeInit("LeftAiTradeStatus");
            RightAiTradeStatus = SafeInit("RightAiTradeStatus");
        }

        public GameObject LeftAccept;
        public GameObject RightAccept;
        public GameObject CommitTrade;
        public GameObject CancelTrade;
        public GameObject LeftPlayerName;
        public GameObject RightPlayerName;
        public GameObject LeftPlayerIncrement;
        public GameObject LeftPlayerDecrement;
        public GameObject RightPlayerIncrement;
        public GameObject RightPlayerDecrement;
        public GameObject RightAddTradeRow;
        public GameObject LeftAddTradeRow;
        public GameObject Panel;
        public GameObject Modal;
        public GameObject WaitingAgreementLabel;
        public GameObject WarningLabel;
        public GameObject LeftAiTradeStatus;
        public GameObject RightAiTradeStatus;
        public GameObject LeftTradeColumn;
        public GameObject RightTradeColumn;
    }
}
