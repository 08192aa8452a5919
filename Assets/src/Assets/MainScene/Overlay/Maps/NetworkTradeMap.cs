/*
 * Collects the objects of the network trade panel by name: the TradeModal, the NetworkTrade panel
 * inside it, and the panel's cancel and accept buttons, request info texts, request panel and
 * selector panel.
 */
using UnityEngine;

namespace Assets.MainScene.Overlay.Maps
{
    public class NetworkTradeMap : SettingsUiMap.SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject NetworkSelectorPanel;

        public GameObject TradeCancelButton;
        public GameObject RequestInfoText;
        public GameObject RequestInfoStatus;
        public GameObject RequestPanel;

        public GameObject RespondeeTradeAcceptButton;

        public NetworkTradeMap()
        {
            // Modal and Panel are found first because every later lookup is scoped to Panel.
            // TradePanelMap uses the same TradeModal name.
            Modal = SafeInit("TradeModal");
            Panel = SafeInit(Modal, "NetworkTrade");
            TradeCancelButton = SafeInit(Panel, "TradeRequestCancelButton");
            RequestInfoText = SafeInit(Panel, "RequestInfoText");
            RequestInfoStatus = SafeInit(Panel, "RequestInfoStatus");
            RequestPanel = SafeInit(Panel, "RequestPanel");
            RespondeeTradeAcceptButton = SafeInit(Panel, "RespondeeTradeAcceptButton");
            NetworkSelectorPanel = SafeInit(Panel, "SelectorPanel");
        }
    }
}
