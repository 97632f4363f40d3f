/*
 * Fills the UILabel on the same object at Start with the localized text for each id in textIds,
 * joined without separators; an empty list leaves the label text untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabelTranslator : MonoBehaviour
{
    [SerializeField]
    protected List<string> textIds;

    protected void Start()
    {
        if (textIds.Count > 0)
        {
            UILabel label = GetLabel();
            string value = string.Empty;
            foreach (string s in textIds)
            {
                value += LocaleManager.instance.GetItem(s);
            }

            label.text = value;
        }
    }

    protected UILabel GetLabel()
    {
        var label = GetComponent<UILabel>();
        if (label == null)
        {
            // A missing UILabel raises an exception instead of returning null.
            throw new System.NullReferenceException("Game object does not have an UILable component");
        }

        return label;
    }
}
