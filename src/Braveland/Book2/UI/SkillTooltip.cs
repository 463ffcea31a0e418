/*
 * Tooltip for a skill slot showing a title, a wrapped description, a cost and an optional message.
 * Its button stays invisible unless a tap handler was set before Configure. A vertical flip
 * switches to another sprite layout instead of mirroring, and mirrored content also moves the
 * touch area.
 */
using System;
using UnityEngine;
using PPTech;
using PPTech.GeometryUtils;

namespace Braveland.Book2.UI
{
	public class SkillTooltip : Tooltip
	{
		[NonSerialized]
		public string titleKey;
		[NonSerialized]
		public string message;
		[NonSerialized]
		public int cost;
		public PPSpriteButton button;

		[SerializeField]
		protected TouchLayerArea layer;
		[SerializeField]
		protected Transform content;
		[SerializeField]
		protected PPTextMesh titleText;
		[SerializeField]
		protected PPTextMesh costText;
		[SerializeField]
		protected PPTextMesh messageText;

		protected override void Configure()
		{
			textMesh.text = PPText.Wrap(text, 33);
			// SkillsPopup assigns Tap only for learnable, affordable skills, so in every other
			// case the button is hidden.
			if(button.Tap == null)
				button.OpacityController.opacity = 0;
			titleText.SetLocalizedText(titleKey);
			
			if(costText)
				costText.text = cost.ToString();
			
			if(messageText)
				messageText.text = message ?? String.Empty;
		}
		
		protected override void Cleanup()
		{
			if(button)
				button.Tap = null;
		}

		protected override void Invert(bool invertX, bool invertY)
		{
			if(invertY)
			{
				var zp = GetComponent<PPSprite>();
				zp.Play("tultip_1");
				zp.offset = new Vector2(246, -48);
				content.localPosition = new Vector3(252, -28, -0.5f);
				layer.TouchArea = zp.GetSpriteArea();
				// The vertical flip is fully handled by the alternate sprite, so only a horizontal
				// flip still goes to the base.
				invertY = false;
			}

			if(invertX || invertY)
				base.Invert(invertX, invertY);
		}
		
		protected override void InvertContent(bool invertX, bool invertY)
		{
			if(invertX)
			{
				var p = content.localPosition;
				p.x = -p.x;
				content.localPosition = p;
				var a = layer.TouchArea;
				// Mirrors the rectangle around x = 0: x 10 with width 40 (covering 10..50) becomes
				// x -50 (covering -50..-10).
				a.x = -a.width - a.x;
				layer.TouchArea = a;
			}
			if(invertY)
			{
				var p = content.localPosition;
				p.y = -p.y;
				content.localPosition = p;
				var a = layer.TouchArea;
				a.y = -a.height - a.y;
				layer.TouchArea = a;
			}
		}
	}
}
