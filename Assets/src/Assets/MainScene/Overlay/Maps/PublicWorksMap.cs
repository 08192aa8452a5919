/*
 * Gathers the scene objects used by the public works screens. These are the info container with
 * its image, list arrows, name, cost columns and rule text, along with the sub-menu rows, a crane
 * control and the stage menu buttons. Most objects are looked up by name without a parent. Those
 * given a parent are found under an object resolved earlier in the constructor, so the order of
 * the lookups matters.
 */
using UnityEngine;

namespace Assets.MainScene.Overlay.Maps
{
    public class PublicWorksMap : SettingsUiMap.SelfInitializer
    {
        public GameObject Container;
        public GameObject SubMenu;
        public GameObject Finish;

        public GameObject GoBackFromSubMenu;

        public GameObject GoBackFromStageMenu;

        public GameObject StageMenu;
        public GameObject AddStage;
        public GameObject RemoveStage;
        public GameObject AddFoundation;

        public GameObject SubMenuPlace;

        public GameObject Image;
        public GameObject ListLeft;
        public GameObject ListRight;
        public GameObject Name;
        public GameObject CostLeft;
        public GameObject CostRight;
        public GameObject SubMenuRow1;
        public GameObject SubMenuRow2;
        public GameObject SubMenuRow3;
        public GameObject SubMenuRow3_1;
        public CraneControl CraneControl;
        public GameObject Column1;
        public GameObject Column2;

        internal UiMap.HelpBuildingRuleText RuleText;

        public PublicWorksMap()
        {
            Container = SafeInit("PublicWorksInfo");
            Image = SafeInit(Container, "WonderImage", false);
            ListLeft = SafeInit("WListLeftButton");
            ListRight = SafeInit("WListRightButton");
            Name = SafeInit("WonderName");
            Column1 = SafeInit("Column1");
            // CostLeft and CostRight are looked up inside Column1 and Column2, so each column must
            // be assigned before its cost text.
            CostLeft = SafeInit(Column1, "WonderCost1");
            Column2 = SafeInit("Column2");
            CostRight = SafeInit(Column2, "WonderCost2");

            // RuleText and CraneControl are both built from Container, which is resolved at the
            // top of the constructor.
            RuleText = new UiMap.HelpBuildingRuleText(Container);

            SubMenu = SafeInit("PublicWorksSubMenu");

            SubMenuRow1 = SafeInit(SubMenu, "Row1");
            SubMenuRow2 = SafeInit(SubMenu, "Row2");
            SubMenuRow3 = SafeInit(SubMenu, "Row3");
            SubMenuRow3_1 =SafeInit(SubMenu,  "Row 3 (1)");

            // The crane control uses its default name and is looked up under Container.
            CraneControl = new CraneControl(Container);

            Finish = SafeInit("FinishPublicWorksButton");
            GoBackFromSubMenu = SafeInit("PWSubGoBackButton");

            GoBackFromStageMenu = SafeInit("PWGoBackButton");

            StageMenu = SafeInit("PublicWorksStageMenu");
            AddStage = SafeInit("AddStageButton");
            RemoveStage = SafeInit("RemoveStageButton");
            // The object that holds the remove stage button is hidden at construction, so the
            // stage menu opens without it.
            RemoveStage.transform.parent.gameObject.SetActive(false);
            AddFoundation = SafeInit("AddFoundationButton");

            SubMenuPlace = SafeInit("PWFinishStageButton");
        }
    }
}
