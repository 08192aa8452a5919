/*
 * Drives a feedback form. Reset empties the subject and text fields, hides the warning and toggles
 * the first ToggleButton. Submit gathers the subject, the label of the toggled state button and
 * the text; if any is empty it shows a red prompt, otherwise it writes a FeedbackEntity to the
 * feedbackheroes table with the connection string of the scene's AzureTableObject and shows a
 * green success message. Start publishes the form's GameObject through the static Instance.
 */
using System;
using System.Linq;
using Assets.CommonComponents;
using RulesLibrary.Implementations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeedbackForm : MonoBehaviour
{
    public static GameObject Instance;

    public void Start()
    {
        Instance = this.gameObject;
    }

    public void Reset()
    {
        transform.Find("WarningRow").Find("WarningText").gameObject.SetActive(false);
        transform.Find("SubjectRow").Find("SubjectInput").GetComponent<TMP_InputField>().text = string.Empty;
        GetComponentsInChildren<ToggleButton>().First().Toggle();
        transform.Find("FeedbackTextRow").Find("FeedbackInput").GetComponent<TMP_InputField>().text = string.Empty;
    }

    public void Submit()
    {
        var feedbackRepo = new AzureTableHelper<FeedbackEntity>(UnityEngine.Object.FindObjectOfType<AzureTableObject>().ConnectionString, "feedbackheroes");
        var subject = transform.Find("SubjectRow").Find("SubjectInput").GetComponent<TMP_InputField>().text;
        // Takes the label of the first toggled button, or null when none is toggled, which then
        // fails the check below.
        var state   = GetComponentsInChildren<ToggleButton>().FirstOrDefault(x=>x.IsToggled)?.GetComponentInChildren<TextMeshProUGUI>().text;
        var feedback = transform.Find("FeedbackTextRow").Find("FeedbackInput").GetComponent<TMP_InputField>().text;

        var warnings= transform.Find("WarningRow").Find("WarningText").GetComponent<TextMeshProUGUI>();

        warnings.gameObject.SetActive(true);
        if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(state) || string.IsNullOrEmpty(feedback) )
        {
            warnings.text = $"Please fill in all the details";
            warnings.color = new Color32(205,9,9,255);
            return;
        }
        

        // Rows are partitioned by device identifier and keyed by a fresh GUID, so each submission
        // adds a new row; GameId falls back to Guid.Empty when no game is running.
        var logEntry = new FeedbackEntity
        {
            Feedback = feedback,
            State = state,
            Title = subject,
            PartitionKey = SystemInfo.deviceUniqueIdentifier,
            RowKey = System.Guid.NewGuid().ToString(),
            GameId =( GameManager.Info?.Manager?.GameId ?? Guid.Empty).ToString(),
        };

        feedbackRepo.LogEntity(logEntry);


        warnings.text = $"Success";
        warnings.color = new Color32(79, 192, 52, 255);
    }
}
