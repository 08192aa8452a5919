/*
 * Base for scene scripts that look up UI objects by name and throw MissingComponentException when
 * one is absent, so setup stops at the missing asset.
 */
using UnityEngine;

public abstract class InterfaceMapBase : MonoBehaviour
{
    protected GameObject SafeInit(string assetName)
    {
        var result = GameObject.Find(assetName);
        if (result == null)
        {
            throw new MissingComponentException("Missing asset. Name: " + assetName);
        }

        return result;
    }

    /// <summary>
    /// Searches only below ancestor, never ancestor itself; a given activate sets the found object
    /// active or inactive, and null leaves it as it is.
    /// </summary>
    protected GameObject SafeInit(GameObject ancestor, string assetName, bool? activate = null)
    {
        var result = ancestor.FindDescendant(assetName);
        if (result == null)
        {
            throw new MissingComponentException("Missing asset. Name: " + assetName);
        }

        if (activate != null)
        {
            result.SetActive(activate.Value);
        }

        return result;
    }   
}
