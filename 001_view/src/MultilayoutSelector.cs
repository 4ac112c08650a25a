using System;
using System.Collections.Generic;
using UnityEngine;

/* Update the layout of the objects specified in the incoming LayoutGroup. 
 * A group has a required string name, and then a preset list of Object Groups.
 * Designed for simplicity of implementation.
 */
[Serializable]
public class MultiLayoutSelector : MonoBehaviour
{
    public List<LayoutGroup> groupDefinitions;

    public bool testForceNormal, testForceML;

    //update the currently linked objects with their desired layout settings in the incoming group.
    public void UpdateLayout(string groupName)
    {
        //find our group
        LayoutGroup foundGroup = groupDefinitions.Find((LayoutGroup group) =>
        {
            return group.groupName == groupName;
        });
        if (foundGroup == null)
        {
            return;
        }

        //update the objects in the group
        foreach (ObjectLayoutDefinition def in foundGroup.definitions)
        {
            //if we have this object present, update as desired
            if (def.objectTransform != null)
            {
                if (def.controlIsActive)
                {
                    def.objectTransform.gameObject.SetActive(def.isActive);
                }
                if (def.controlPosition)
                {
                    def.objectTransform.GetComponent<RectTransform>().anchoredPosition = def.localPosition;
                }
                if (def.controlScale)
                {
                    def.objectTransform.localScale = def.localScale;
                }
            }
        }
    }

    private void Update()
    {
        if (testForceML)
        {
            testForceML = false;
            UpdateLayout("ML");
        }

        if (testForceNormal)
        {
            testForceNormal = false;
            UpdateLayout("Normal");
        }
    }
}

//the layout group definitions available for use in the game, with names
[Serializable]
public class LayoutGroup
{
    public string groupName;
    public List<ObjectLayoutDefinition> definitions;
}

//the objects--and their properties--available for use in this game. Each object has an id,
//and the setting it's allowed to change (such as scale or position), and the values it should
//use in the normal and multilayout cases.
//enabling will enable, and disabling will disable it, wheras other aspects of the layout could
//result in a "blank" state. Real usage should seperate the multi and regular objects into
//different groupings, and then only use their "isActive" settings.
[Serializable]
public class ObjectLayoutDefinition
{
    public string objectId;
    public bool isActive = true;    //default to active, because it's more convenient for use

    public bool controlIsActive;
    public Transform objectTransform;

    public bool controlPosition = true;
    public Vector3 localPosition;
    public bool controlScale = true;
    public Vector3 localScale;
}
