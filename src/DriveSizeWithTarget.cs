/*
 * Copies Target's sizeDelta onto this RectTransform every frame, in edit mode too; nothing happens
 * while Target is unset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DriveSizeWithTarget : MonoBehaviour
{
	public RectTransform Target;
	
	void Update ()
	{
		if (Target != null)
		{
			RectTransform _rectTransform = (RectTransform)this.transform;
			_rectTransform.sizeDelta = Target.sizeDelta;
		}
	}
}
