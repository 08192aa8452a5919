/*
 * Makes links in a TextMeshPro UI text interactive. Clicking a link shows the building description
 * whose BuildingType matches the link ID. Moving the pointer switches the cursor between its link
 * and regular looks. Awake caches the text, canvas and camera, and Start finds the cursor setter
 * and the description panel through the GameManager.
 */
using System;
using TMPro;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TMP_GUI_EventHandler : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler
{
    private TextMeshProUGUI m_TextMeshPro;
    private BuildingHelpDescription m_Description;
    private Canvas m_Canvas;
    private Camera m_Camera;
    private CursorSetter m_Cursor;
    private GameObject m_scroll;

    void Awake()
    {
        m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        m_Canvas = gameObject.GetComponentInParent<Canvas>();
        // Screen-space overlay canvases need a null camera for TextMeshPro's hit tests.
        if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            m_Camera = null;
        else
            m_Camera = m_Canvas.worldCamera;
        
        // This throws unless a parent ScrollRect has a Scrollbar somewhere beneath it.
        m_scroll = m_TextMeshPro.gameObject.GetComponentInParent<ScrollRect>().gameObject.GetComponentInChildren<Scrollbar>().gameObject;
        
    }

    private void Update()
    {
    }

    void Start()
    {
        m_Cursor = gameObject.GetComponentInParent<CursorSetter>();

        var gameManager = GameObject.FindObjectOfType<GameManager>();
        m_Description = gameManager.UiMap.HelpPanel.BuildingDescription.Container.GetComponent<BuildingHelpDescription>();

        if (m_Cursor == null)
        {
            Debug.Log("Couldn't find CursorSetter component");
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The hit test uses Input.mousePosition rather than the event's position.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);
        if (linkIndex != -1) // was a link clicked?
        {
            TMP_LinkInfo linkInfo = m_TextMeshPro.textInfo.linkInfo[linkIndex];

            BuildingType r;
            // The parse ignores case. If the ID does not parse, r keeps the enum's default value,
            // which is still passed to Show.
            Enum.TryParse(linkInfo.GetLinkID(), true, out r);
            m_Description.Show(r);
        }
    }
    
    public void OnPointerMove(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);
        if (linkIndex != -1) // is the pointer over a link?
        {
            // The cursor setter may be missing, because Start only logs in that case.
            m_Cursor?.SetLink();
        }
        else
        {
            m_Cursor?.SetRegular();
        }
    }
}
