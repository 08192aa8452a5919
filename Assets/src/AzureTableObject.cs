using HexGridStandard;
using RulesEngine.Azure;
using UnityEngine;

/// <summary>
/// Holds the storage settings and builds the shared AzureSource from them; the feedback form reads
/// ConnectionString from the first instance it finds.
/// </summary>
public class AzureTableObject : MonoBehaviour
{
    public string ConnectionString;
    public string Table;
    public string Blob;
    
    public AzureSource AzureSource;
    
    // Start is called before the first frame update
    void Start()
    {
        AzureSource = new AzureSource(this.ConnectionString, this.Table, this.Blob);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
