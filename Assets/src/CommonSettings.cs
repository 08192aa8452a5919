/*
 * Reads the network-log toggle's state, ignoring the setting argument, applies it to
 * AzureLogHelper, saves it under LogNetwork and logs it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonSettings : MonoBehaviour
{
    public void ToggleNetworkLogs(bool setting)
    {
        AzureLogHelper.SendNetworkLogs = GameObject.Find("EnableNetworkLogsToggle").GetComponent<Toggle>().isOn;
        GameConfiguration.WriteConfigLine("LogNetwork", AzureLogHelper.SendNetworkLogs.ToString());
        Debug.Log(AzureLogHelper.SendNetworkLogs);
    }
}
