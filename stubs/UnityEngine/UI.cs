// Stand-in for Unity's UI and EventSystems (not Unity's code): the UI components keep their values; nothing is drawn, and the host calls the pointer handlers.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Behaviour
    {
        private float current;
        public float minValue;
        public float maxValue = 1f;

        // The slider shows its value within its bounds.
        public float value
        {
            get => Mathf.Clamp(current, minValue, maxValue);
            set => current = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : Behaviour
    {
        public Vector2 spacing;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right
        }

        public InputButton button;
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
