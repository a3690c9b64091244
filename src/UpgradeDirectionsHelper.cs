/*
 * Shades six rows of images, one row per direction, as bars whose lit length is that direction's
 * training value relative to the largest of the six.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeDirectionsHelper : MonoBehaviour
{
	public Image [] sw, nw, n,ne,se,s;
	private float alphaMin = 0.2f;
	private float alphaMax = 1.0f;

	void updateDirection(Image [] imgs , uint value,int max)
	{
		// Each image covers 1/Length of the range. Example with 4 images, value 3 and max 6:
		// normalized 0.5 lights the first two at alpha 1, and the rest fall to 0.2. A max of 0
		// leaves every image at 0.2.
		float slotValue = 1f/ imgs.Length;
		float normalized = 0;
		if(max>0)
		{
			normalized = (float)value/max;			
		}
		for(int i = 0; i < imgs.Length; i++)
		{
			Image img = imgs[i];
			Color c = img.color;
			c.a = Mathf.Lerp(alphaMin,alphaMax,Mathf.Clamp01(normalized/slotValue));
			img.color =c;
			normalized-=slotValue;
		}
	}

	public void setTrainDirections (UnitPowers trainDirections)
	{
		int maxValue = 0;
		maxValue = Mathf.Max(maxValue, (int)trainDirections.n );
		maxValue = Mathf.Max(maxValue, (int)trainDirections.ne );
		maxValue = Mathf.Max(maxValue, (int)trainDirections.nw );

		maxValue = Mathf.Max(maxValue, (int)trainDirections.s );
		maxValue = Mathf.Max(maxValue, (int)trainDirections.se );
		maxValue = Mathf.Max(maxValue, (int)trainDirections.sw );


		updateDirection(n,trainDirections.n,maxValue);
		updateDirection(ne,trainDirections.ne,maxValue);
		updateDirection(nw,trainDirections.nw,maxValue);
		updateDirection(s,trainDirections.s,maxValue);
		updateDirection(se,trainDirections.se,maxValue);
		updateDirection(sw,trainDirections.sw,maxValue);		
	}
}
