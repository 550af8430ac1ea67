/*
 * Reads and writes the system clipboard through GUIUtility's non-public static systemCopyBuffer
 * property. The property is found by reflection on first use and cached in a static field.
 */
using System;
using System.Reflection;
using UnityEngine;

public class ClipboardHelper
{//https://answers.unity.com/questions/840650/is-it-possible-to-access-the-systemcopybuffer-with.html

    // property info (caching for performance):
    private static PropertyInfo m_systemCopyBufferProperty = null;

    private static PropertyInfo GetSystemCopyBufferProperty()
    {
        if (m_systemCopyBufferProperty == null)
        {
            // this accesses an internal Unity class by reflection:
            m_systemCopyBufferProperty = typeof(GUIUtility).GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);
            // The method throws rather than returning null, so a failed lookup surfaces at the
            // clipboard access. The cache stays null, so each later access retries the lookup.
            if (m_systemCopyBufferProperty == null)
            {
                throw new Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
            }
        }

        return m_systemCopyBufferProperty;
    }

    public static string clipBoard // (previously GUIUtility.systemCopyBuffer)
    {
        get
        {
            // The instance and index arguments are null because the property is static and not
            // indexed.
            return (string)GetSystemCopyBufferProperty().GetValue(null, null);
        }
        set
        {
            GetSystemCopyBufferProperty().SetValue(null, value, null);
        }
    }
}
