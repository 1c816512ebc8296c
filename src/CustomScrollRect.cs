/*
 * A ScrollRect that turns a short drag back into a button tap. The pressed object is recorded when
 * the drag begins. When the drag ends, StageSelect judges whether the gesture was a swipe. If it
 * was not, a click is forwarded only when the pointer was released over the same release, bonus or
 * stage-number element that was pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class CustomScrollRect : ScrollRect
{
	private GameObject TapGO;

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		// Remembers the press target so that OnEndDrag can require the release to land on it.
		TapGO = eventData.pointerPress;
	}

	public override void OnDrag(PointerEventData eventData)
	{
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);

		// The StageSelect is expected two levels up the hierarchy. Its OnScroll result decides
		// between swipe and tap.
		var s = this.transform.parent.parent.GetComponent<StageSelect>();

		// スワイプ動作？
		if (!s.OnScroll(eventData.pressPosition, eventData.position)) {
			// 個別判定：ステージ開始、数字、解放ボタン
			var isTap = false;
			if (eventData.pointerEnter != null) {
				// 解放ボタン
				if (eventData.pointerEnter.name.Equals("release") && eventData.pointerEnter == TapGO) {
					isTap = true;
				// ステージ開始＆数字
				} else if (	eventData.pointerEnter.name.Equals("num") && 
							eventData.pointerEnter.transform.parent.parent.gameObject == TapGO ) {
					isTap = true;
				// ボーナスステージ
				} else if (eventData.pointerEnter.name.Equals("bonus") && eventData.pointerEnter == TapGO) {
					isTap = true;
				}
			}

			// ボタン選択
			var trg = eventData.lastPress;
			if (trg != null && isTap) {
				var btn = trg.GetComponent<Button>();
				if (btn != null) {
					btn.OnPointerClick(eventData);
				}
			}
		}
	}
}
