using UnityEngine;

/// <summary>
/// Editor gizmo that labels a point of the scene with a short text (stack counts, army power).
/// The engine calls OnDrawGizmos only in its editor, so nothing is drawn while the game runs.
/// </summary>
public static class TextGizmo {
	const float MarkSize = 4f;

	/// <summary>
	/// Marks <paramref name="position"/> (in the space of Gizmos.matrix) with a small cross; the
	/// text itself is written by the editor's label drawing, which only the editor has.
	/// </summary>
	public static void Draw(Vector3 position, string text) {
		if (string.IsNullOrEmpty(text)) {
			return;
		}
		Vector3 p = Gizmos.matrix.MultiplyPoint3x4(position);
		Gizmos.DrawLine(p + new Vector3(-MarkSize, 0f, 0f), p + new Vector3(MarkSize, 0f, 0f));
		Gizmos.DrawLine(p + new Vector3(0f, -MarkSize, 0f), p + new Vector3(0f, MarkSize, 0f));
	}
}
