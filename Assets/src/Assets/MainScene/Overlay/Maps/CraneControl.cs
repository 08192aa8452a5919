/*
 * Holds the scene objects of a crane exchange control, looked up by name: the container under a
 * given ancestor, then its two toggles, its name display and its count under that container.
 */
using UnityEngine;

namespace Assets.MainScene.Overlay.Maps
{
    public class CraneControl : SettingsUiMap.SelfInitializer
    {
        public GameObject Container;
        public GameObject ToggleLeft;
        public GameObject ToggleRight;
        public GameObject Display;
        public GameObject Count;

        public CraneControl(GameObject ancestor, string name = "Crane Exchange")
        {
            Container = SafeInit(ancestor, name);
            ToggleLeft = SafeInit(Container, "ToggleLeft");
            ToggleRight = SafeInit(Container, "ToggleRight");
            Display = SafeInit(Container, "ResourceName");
            Count = SafeInit(Container, "Count");
        }
    }
}
