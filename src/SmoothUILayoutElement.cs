/*
 * Moves this object over time toward the world position of its Target, then fires two callbacks:
 * one kept for every arrival and one cleared after it fires. Destroying this object also destroys
 * the Target.
 */
using UnityEngine;
using System.Collections;

public class SmoothUILayoutElement : MonoBehaviour {

    #region Public
    public delegate void UISmoothDelegate();
    public event UISmoothDelegate OnEndTranslate {
        add { onEndTranslate_Internal += value; }
        remove { onEndTranslate_Internal -= value; }
    }

    public event UISmoothDelegate OnEndTranslateOnce {
        add { onEndTranslateOnce_Internal += value; }
        remove { onEndTranslateOnce_Internal -= value; }
    }

    public RectTransform Target;
    public AnimationCurve SpeedCurve;
    public float Duration = 1f;
    #endregion

    #region Private
    private UISmoothDelegate onEndTranslate_Internal;
    private UISmoothDelegate onEndTranslateOnce_Internal;
    #endregion

    #region Public Methods
    public void RefreshPosition(bool pInstant = false, float pWaitDuration = 0f) {
        // Stops any running move so only one coroutine drives the position; the next move starts
        // from the current spot.
        StopAllCoroutines();

        if (Target != null) {
            if (gameObject.activeInHierarchy) {
                StartCoroutine(Move_Coroutine(pInstant, pWaitDuration));
            } else {
                // Coroutines cannot start on an inactive object, so it snaps to the target and
                // reports arrival at once.
                this.transform.position = Target.position;
                callOnEndTranlateCallbacks();
            }
        }
    }
    #endregion

    #region Private methods
    private IEnumerator Move_Coroutine(bool pInstant, float pWaitDuration) {
        // An instant move starts at time 1, skips the loop and lands on the target after the wait.
        float time = pInstant ? 1f : 0f;
        Vector3 initPos = transform.position;

        yield return new WaitForSeconds(pWaitDuration);
        while (time < 1f) {
            if (Target == null) {
                yield break;
            }

            // The factor is time times the curve value, e.g. 0.5 × 0.5 = 0.25 of the way; Target
            // is reread each frame.
            transform.position = Vector3.Lerp(initPos, Target.position, time * SpeedCurve.Evaluate(time));
            time += Time.deltaTime / Duration;
            yield return null;
        }

        transform.position = Vector3.Lerp(initPos, Target.position, 1f);

        callOnEndTranlateCallbacks();
    }

    private void callOnEndTranlateCallbacks() {
        if (onEndTranslate_Internal != null)
            onEndTranslate_Internal();

        if (onEndTranslateOnce_Internal != null) {
            onEndTranslateOnce_Internal();
            // Reset after the call, so these listeners run only once.
            onEndTranslateOnce_Internal = null;
        }
    }
    #endregion

    #region Unity functions
    private void OnDestroy() {
        if (Target != null) {
            Destroy(Target.gameObject);
        }
    }
    #endregion
}
