/*
 * Shows the sound button's sprite for the three-state setting in SoundManager.Mute: Start only
 * reads the stored state, Click advances it, and states 0, 1 and 2 show On, Vibrate and Off.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundClose : MonoBehaviour {

    public Sprite On;
    public Sprite Off;
    public Sprite Vibrate;
	public Image image;

	private void Start ()
	{
		var result = ManagerBase<SoundManager>.Instance.Mute(true);
        image.sprite = (result == 0) ? On : (result == 1) ? Vibrate : Off;
	}

    public void Click ()
    {
        var result = ManagerBase<SoundManager>.Instance.Mute(false);
        image.sprite = (result == 0) ? On : (result == 1) ? Vibrate : Off; 
	}
}
