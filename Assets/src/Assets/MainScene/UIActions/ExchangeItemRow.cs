/*
 * Binds one exchange row for a fixed resource to its UI controls. Init reads the first child of
 * the given parent and finds these controls by name: the name and count texts, the add and
 * subtract buttons, the trade label, the prestige and ducat texts and the transaction text. It can
 * also write the resource's display name, and it returns the row so a call can be chained onto the
 * constructor.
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
    public class ExchangeItemRow 
    {
        public ExchangeItemRow(ResourceType resource)
        {
            Resource = resource;
        }

        public TextMeshProUGUI Name { get; set; }
        public TextMeshProUGUI Count { get; set; }
        public Button Add { get; set; }
        public Button Remove { get; set; }


        /// <summary>
        /// Set only in the constructor, so a row always stands for the one resource it was created
        /// with.
        /// </summary>
        public ResourceType Resource { get; }

        public TextMeshProUGUI InfluenceAmt { get; set; }
        public TextMeshProUGUI PrestigeAmt { get; set; }
        public TextMeshProUGUI DucatAmt { get; set; }
        public TextMeshProUGUI InfluenceLabel { get; set; }
        public TextMeshProUGUI PrestigeLabel { get; set; }
        public TextMeshProUGUI DucatLabel { get; set; }

        public TextMeshProUGUI TradeLabel { get; set; }

        public TextMeshProUGUI Transaction { get; set; }

        public ExchangeItemRow Init(GameObject parent, bool updateName = false)
        {
            // All lookups go through the parent's first child. Transform.Find returns null for a
            // missing name, and the GetComponent call after it then throws.
            var child = parent.transform.GetChild(0).transform;

            Name = child.Find("ResourceName").GetComponent<TextMeshProUGUI>();
            if (updateName)
            {
                Name.text = Resource.GetName(false, true);
            }

            Count = child.Find("Count").GetComponent<TextMeshProUGUI>();

            // Add and Subtract sit under a Controls child rather than directly under the row.
            Add = child.Find("Controls").transform.Find("Add").GetComponent<Button>();
            Remove = child.Find("Controls").transform.Find("Subtract").GetComponent<Button>();

            TradeLabel = child.transform.Find("BuySellLabel").GetComponent<TextMeshProUGUI>();
            PrestigeLabel = child.transform.Find("PrestigeLabel").GetComponent<TextMeshProUGUI>();
            DucatLabel = child.transform.Find("DucatLabel").GetComponent<TextMeshProUGUI>();
            PrestigeAmt = child.transform.Find("PrestigeAmount").GetComponent<TextMeshProUGUI>();
            DucatAmt = child.transform.Find("DucatAmount").GetComponent<TextMeshProUGUI>();
            Transaction = child.transform.Find("Transaction").GetComponent<TextMeshProUGUI>();

            return this;
        }
    }
}
