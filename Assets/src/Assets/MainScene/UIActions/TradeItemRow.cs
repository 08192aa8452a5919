/*
 * Binds one trade row to its controls. Init calls Populate, which finds the name and count texts,
 * the add and subtract buttons, the left and right toggles and the delete button under the
 * parent's first child, and Init then returns the row.
 */
using RulesLibrary.Extensions;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.MainScene.UIActions
{
    public class TradeItemRow
    {
        /// <summary>
        /// Resource defaults to the zero value of ResourceType and, unlike in ExchangeItemRow, can
        /// be changed after construction.
        /// </summary>
        public TradeItemRow(ResourceType resource = default(ResourceType))
        {
            Resource = resource;
        }

        public TextMeshProUGUI Name { get; set; }
        public TextMeshProUGUI Count { get; set; }
        public Button Add { get; set; }
        public Button Remove { get; set; }
        public Button Left { get; set; }
        public Button Right { get; set; }
        public Button Delete { get; set; }


        public ResourceType Resource { get; set; }

        public TradeItemRow Init(GameObject parent, bool updateName = false)
        {
            Populate(parent, updateName);

            return this;
        }

        /// <summary>
        /// Protected so that derived rows can reuse these lookups. The resource's display name is
        /// written only when updateName is true.
        /// </summary>
        protected void Populate(GameObject parent, bool updateName = false)
        {
            var child = parent.transform.GetChild(0).transform;

            Name = child.Find("ResourceName").GetComponent<TextMeshProUGUI>();
            if (updateName)
            {
                Name.text = Resource.GetName(false, true);
            }

            Count = child.Find("Count").GetComponent<TextMeshProUGUI>();

            Add = child.Find("Controls").transform.Find("Add").GetComponent<Button>();
            Remove = child.Find("Controls").transform.Find("Subtract").GetComponent<Button>();
            Left = child.Find("ToggleLeft").GetComponent<Button>();
            Right = child.Find("ToggleRight").GetComponent<Button>();
            Delete = child.Find("Delete").GetComponent<Button>();
        }
    }
}
