/*
 * Slides a UI element in on each enable: it jumps to a viewport-based offset position, then eases
 * back to where it first was.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FloatUI : MonoBehaviour {

	 private Vector3 startPos;
	    
	    public Vector3 offset;
	    
	    void OnEnable()
	    {
	        // A zero start position counts as unset, so the first enable records it and later
	        // enables return there.
	        if(startPos == Vector3.zero)
	            startPos = transform.position;

        RectTransform rect = GetComponent<RectTransform>();
        rect.localPosition = Camera.main.ViewportToScreenPoint(offset * 1.3f);
		
		StartCoroutine("flow");

	    }

	  public IEnumerator flow()
	    {
	        while((startPos - transform.position).sqrMagnitude > 0.1f)
	        {
	            transform.position = Vector3.Lerp(transform.position, startPos, Time.deltaTime * 5f);
	            yield return null;
	        }
	        transform.position = startPos;
	    }

}
