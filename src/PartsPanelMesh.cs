/*
 * Shows a preview mesh for one part, picked from PartsMesh by the integer value of Define.Parts,
 * and turns it to face a direction. While the camera moves and the operate panel is active, Update
 * reapplies the stored direction every frame. OnView hides every mesh before showing one, and null
 * slots are skipped.
 */
using UnityEngine;

public class PartsPanelMesh : MonoBehaviour
{
	public GameObject[] PartsMesh;

	private Define.Direction _Dir;

	private void Start()
	{
		Disable();
	}

	private void Update()
	{
		if (Singleton<GameManager>.Instance.IsMoveCamera && Singleton<GameManager>.Instance.PartsPanelOperate.gameObject.activeSelf) {
			SetDirection(_Dir);
		}
	}

	private void Disable()
	{
		foreach (var pa in PartsMesh) {
			if (pa != null) {
				pa.SetActive(false);
			}
		}
	}

	public void OnView(Define.Parts parts, Define.Direction dir)
	{
		Disable();
		// The part's integer value must be a valid index into PartsMesh.
		var pa = PartsMesh[(int)parts];
		if (pa != null) {
			pa.SetActive(true);
			SetDirection(dir);
		}
	}

	public void OnHide()
	{
		Disable();
	}

	public void SetDirection(Define.Direction dir)
	{
		_Dir = dir;

		var q = transform.rotation.eulerAngles;
		q.x = q.z = 0f;
		// Only the yaw is kept, in 90-degree steps offset by 180. Example: direction value 1 gives
		// 270 degrees.
		q.y = (int)dir * 90f + 180f;

		transform.rotation = Quaternion.Euler(q);
	}
}
