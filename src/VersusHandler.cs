/*
 * Fills a versus screen, with the opponent's name on the upper label and the player's name on the
 * lower one, and passes an AnimationFinished call on to any onAnimationFinished subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VersusHandler : MonoBehaviour {
    public Image upperAvatar;
    public TextMeshProUGUI upperName;
    public Image lowerAvatar;
    public TextMeshProUGUI lowerName;

    public delegate void OnAnimationFinished();
    public event OnAnimationFinished onAnimationFinished;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// The argument order is player first, but the player's name goes to the lower label.
    /// </summary>
    public void setNames(string playerName, String opponentName) {
        upperName.text = opponentName;
        lowerName.text = playerName;
    }

    public void AnimationFinished() {
        if (onAnimationFinished != null)
            onAnimationFinished();
    }
}
