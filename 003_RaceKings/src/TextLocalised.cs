/*
 * Shows a localised string in a uGUI Text. The serialized text is treated as a key: it is trimmed,
 * looked up through Language, formatted with Parameters when these are set, and then put in upper
 * or lower case as configured. Mesh generation and preferred-size queries swap the translation
 * into m_Text, call base Text, and then put the key back, so the stored text stays the key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu( "UI/Localised Text" )]
public class TextLocalised : Text {
    public ConvertCase CaseConversion;
    public string Prefix = string.Empty;

    private object[] StoredParameters;

    public TextLocalised() {
    }

    public object[] Parameters {
        get {
            return StoredParameters;
        }
        // Setting parameters dirties the graphic so the mesh is rebuilt with the newly formatted
        // string.
        set {
            StoredParameters = value;
            Translate();
            SetAllDirty();
        }
    }

    /// <summary>
    /// Returns an empty string while Language is not loaded, so nothing is drawn until a later
    /// rebuild after loading.
    /// </summary>
    private string Translate() {
        if ( !Language.Loaded ) {
            return string.Empty;
        }

        string str = ( StoredParameters != null ) ? Language.Format( m_Text.Trim(), StoredParameters ) : Language.Get( m_Text.Trim() );
        switch ( CaseConversion ) {
            case ConvertCase.ToUpper: {
                return str.ToUpper();
            }

            case ConvertCase.ToLower: {
                return str.ToLower();
            }

            default: {
                return str;
            }
        }
    }

    protected override void OnPopulateMesh( VertexHelper vh ) {
        string text = m_Text;
        m_Text = Translate();
        // Prefix is added after case conversion, so it keeps its own case.
        m_Text = Prefix + m_Text;

        base.OnPopulateMesh( vh );

        m_Text = text;
    }

    public override float preferredWidth {
        get {
            string text = m_Text;
            m_Text = Prefix + Translate();
            float width = base.preferredWidth;
            m_Text = text;
            return width;
        }
    }

    public override float preferredHeight {
        get {
            string text = m_Text;
            m_Text = Translate();
            float height = base.preferredHeight;
            m_Text = text;
            return height;
        }
    }

    private void ChangedLanguage() {
        SetAllDirty();
    }
}
