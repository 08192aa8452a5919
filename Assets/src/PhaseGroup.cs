using UnityEngine;

/// <summary>
/// Holds an Order value for a group of phases; it has no behaviour of its own.
/// </summary>
public class PhaseGroup : MonoBehaviour
{
    public int Order { get; set; }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
