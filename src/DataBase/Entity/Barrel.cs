/*
 * Swaps the renderer's material to a highlight material while the player is within
 * HighlightDistance and restores it otherwise, changing materials only when that state flips.
 */
using UnityEngine;

public class Barrel : Entity
{
	public const float HighlightDistance = 8f;

	private bool _IsHighlighted;
	private Material _BaseMaterial, _HighlightMaterial;
	
	void Update()
	{
		bool isHighlight = Vector3.Distance(Player.Instance.Position, transform.position) < HighlightDistance;
		if (isHighlight != _IsHighlighted)
		{
			_IsHighlighted = isHighlight;
			if (isHighlight)
			{
				// The original material and the highlight material are cached on the first
				// highlight.
				if (_BaseMaterial == null)
				{
					_BaseMaterial = renderer.material;
					_HighlightMaterial = (Material)Resources.Load("Materials/BarrelHighlight");
				}
				renderer.material = _HighlightMaterial;
			}
			else
			{
				renderer.material = _BaseMaterial;
			}
		}
	}
}
