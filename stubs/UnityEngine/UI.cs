// Stand-in for the engine's UI components; the renderer's stand-in prints their changes.
using System;

namespace UnityEngine.UI;

public class Text : Component {
    string _text = "";

    public string text {
        get => _text;
        set => _text = Engine.Change(this, _text, value, gameObject.name + ": " + value);
    }
}

public class InputField : Component {
    public string text = "";
}

public class Button : Component {
    /// <summary>
    /// A plain delegate here; Unity's onClick is a ButtonClickedEvent taking listeners through
    /// AddListener.
    /// </summary>
    public Action onClick;
    bool _interactable = true;

    public bool interactable {
        get => _interactable;
        set => _interactable = Engine.Change(this, _interactable, value, gameObject.name + (value ? " enabled" : " disabled"));
    }
}

public class Image : Component {
    (Color, Sprite) _look = (Color.white, null);

    public Color color {
        get => _look.Item1;
        set => Look(value, sprite);
    }

    public Sprite sprite {
        get => _look.Item2;
        set => Look(color, value);
    }

    void Look(Color p_color, Sprite p_sprite) => _look = Engine.Change(this, _look, (p_color, p_sprite), gameObject.name + ": " + p_color + " " + p_sprite?.name);
}
