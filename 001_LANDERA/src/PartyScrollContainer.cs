/*
 * Arranges child layout items in a single row or column inside this container's bounds. Items are
 * placed from the left or from the top, with fixed spacing between them and margins at the edges.
 * While placing them, DoChildLayout builds innerSize as the total extent of the items plus spacing
 * and margins.
 */
using UnityEngine;

/// <summary>
/// 내부에 존재하는 모든 tk2dUILayoutContainer, ScrollableArea 등의 컴포넌트를 고려하지 못한 버그 패치버전 입니다.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUILayoutContainer_Party")]
public class PartyScrollContainer : tk2dUILayoutContainer {
	public bool horizontal;
	public float spacing;
	public bool expand = true;		// expand to fill perpendicular dimension?
	public Vector2 margin = Vector2.zero;

	protected override void DoChildLayout() {
		int itemCount = layoutItems.Count;
		if (itemCount == 0) {
			return;
		}

		// calculate preferred sizes and determine unused space
		float width = bMax.x - bMin.x - 2 * margin.x;
		float height = bMax.y - bMin.y - 2 * margin.y;
		float space = (horizontal ? width : height) - spacing * (itemCount - 1);
		float totalSpace = space;
		float[] sizes = new float[itemCount]; 
		for (int i = 0; i < itemCount; ++i) {
			tk2dUILayoutItem item = layoutItems[i];
			sizes[i] = item.itemSize;
			space -= sizes[i];
		}

		// apply layout
		Vector3 minPos = Vector3.zero;
		Vector3 maxPos = Vector3.zero;
		float sizeSoFar = 0.0f;
		Matrix4x4 worldToLocal = transform.localToWorldMatrix;

		if (horizontal) {
			// innerSize starts as margins plus gaps only, and the loop adds each item's size. For
			// example, three horizontal items of 100 with spacing 10 and margin 5 end at 10 + 20 +
			// 300 = 330.
			innerSize = new Vector2(2.0f * margin.x + spacing * (itemCount - 1), bMax.y - bMin.y); 
		}
		else {
			innerSize = new Vector2(bMax.x - bMin.x, 2.0f * margin.y + spacing * (itemCount - 1));
		}

		for (int i = 0; i < itemCount; ++i) {
			tk2dUILayoutItem item = layoutItems[i];

			// Needed only when expand is false, to keep the item's own cross-axis bounds,
			// converted into this container's local space.
			Matrix4x4 localToWorld = transform.worldToLocalMatrix * item.gameObj.transform.localToWorldMatrix;

			if (horizontal) {
				if (expand) {
					minPos.y = bMin.y + margin.y;
					maxPos.y = bMax.y - margin.y;
				}
				else {
					minPos.y = localToWorld.MultiplyPoint(item.layout.bMin).y;
					maxPos.y = localToWorld.MultiplyPoint(item.layout.bMax).y;
				}

				minPos.x = bMin.x + margin.x + sizeSoFar;
				maxPos.x = minPos.x + sizes[i];
			}
			else {
				if (expand) {
					minPos.x = bMin.x + margin.x;
					maxPos.x = bMax.x - margin.x;
				}
				else {
					minPos.x = localToWorld.MultiplyPoint(item.layout.bMin).x;
					maxPos.x = localToWorld.MultiplyPoint(item.layout.bMax).x;
				}

				// Vertical stacking runs downward. The first item's top sits at bMax.y minus the
				// margin, and each following item starts lower by the previous size plus spacing.
				maxPos.y = bMax.y - margin.y - sizeSoFar;
				minPos.y = maxPos.y - sizes[i];
			}

            // The local positions are mapped through the container transform's localToWorldMatrix
            // before being applied as the item's bounds.
            item.layout.SetBounds(worldToLocal.MultiplyPoint(minPos), worldToLocal.MultiplyPoint(maxPos));

			sizeSoFar += sizes[i] + spacing;

			if (horizontal) {
				innerSize.x += sizes[i];
			}
			else {
				innerSize.y += sizes[i];
			}
		}
	}
}
