// Stand-in for the Unity engine's UI: what the scripts set on texts, images and buttons.
namespace UnityEngine.UI
{
	public class Text
	{
		public string text = string.Empty;
	}

	public class Image
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool enabled = true;
	}

	public struct SpriteState
	{
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	public class Button
	{
		public bool interactable = true;
		public SpriteState spriteState;
	}
}
