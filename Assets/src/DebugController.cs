using HexGridStandard;
using UnityEngine;

public class DebugController : MonoBehaviour
{
    /// <summary>
    /// Only holds a flag for other code to read.
    /// </summary>
    public bool PrintWarnings = true;

    // Start is called before the first frame update
    void Start()
    {
            
    }

    // Update is called once per frame
    void Update()
    {
       
    }

}
