// Stand-in for UnityEngine.UI's Image, MaskableGraphic and GraphicRaycaster: fields only; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    /// <summary>Lets the EventSystem hit the graphics of the canvas on its own object while enabled.</summary>
    public class GraphicRaycaster : EventSystems.UIBehaviour
    {
    }
}
