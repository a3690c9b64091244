/*
 * Shows the match's remaining time as a rounded whole number. On the player's turn it also pulses
 * a set of indicator images once time falls to a threshold. setMode chooses one of two per-frame
 * text coroutines or clears the display. The pulse runs as its own coroutine, started from the
 * player loop and stopped through resetIndicators. Every loop reads timeLeft from the shared match
 * controller each frame.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class MatchTimer : MonoBehaviour {
    public enum Mode {
        player,
        opponent,
        off
    }

    public TextMeshProUGUI timerText;
    public Image[] indicators;
    public float indicatorThreshold;
    public Vector2 alpha;
    public Vector2 speed;

    private MatchController mMatchController;

    private Mode mMode = Mode.off;
    private Coroutine indicatorsCo;
    private Coroutine updateTimeCo;

    private void Awake() {
        mMatchController = Engine.Instance.matchController;
    }

    private void Start() {
        timerText.text = string.Empty;
        resetIndicators();
    }

    private void Update() {
    }

    public void setMode(bool playerTurn) {
        if(playerTurn) {
            setMode(Mode.player);
        }else {
            setMode(Mode.opponent);
        }
    }

    public void setMode(Mode mode) {
        mMode = mode;

        // The running text loop is stopped before another starts, so two loops never write the
        // text at once.
        stopUpdateTime();

        switch(mMode) {
        case Mode.player:
            updateTimeCo = StartCoroutine(updateTime());
            break;

        case Mode.opponent:
            // The opponent loop never pulses, so a pulse left over from the player's turn is
            // cleared here.
            resetIndicators();
            updateTimeCo = StartCoroutine(updateOpponentTime());
            break;

        case Mode.off:
            timerText.text = string.Empty;
            resetIndicators();
            break;
        }
    }

    public void reset() {
        stopUpdateTime();
        resetIndicators();
        timerText.text = string.Empty;
    }

    private void stopUpdateTime() {
        if(updateTimeCo != null) {
            StopCoroutine(updateTimeCo);
        }
    }

    private IEnumerator updateOpponentTime() {
        while(mMatchController.timeLeft > 0f) {
            timerText.text = string.Empty + Mathf.RoundToInt(mMatchController.timeLeft);
            yield return null;
        }

        resetIndicators();
    }

    private IEnumerator updateTime() {
        while(mMatchController.timeLeft > 0f && !mMatchController.isAutoplay) {
            // RoundToInt rounds to the nearest whole number, so 4.6 seconds shows as 5.
            timerText.text = string.Empty + Mathf.RoundToInt(mMatchController.timeLeft);

            // The null check keeps a single pulse running. resetIndicators sets the handle back to
            // null, which lets a later turn start the pulse again.
            if(mMatchController.timeLeft <= indicatorThreshold && indicatorsCo == null) {
                indicatorsCo = StartCoroutine(indicatorsPulse());
            }

            yield return null;
        }

        resetIndicators();
    }

    private void resetIndicators() {
        if(indicatorsCo != null) {
            StopCoroutine(indicatorsCo);
            indicatorsCo = null;
        }

        // Zero alpha makes every indicator invisible.
        setIndicatorsColor(new Color(1f, 1f, 1f, 0f));
    }

    private void setIndicatorsColor(Color c) {
        for(int i = 0; i < indicators.Length; i++) {
            indicators[i].color = c;
        }
    }

    private IEnumerator indicatorsPulse() {
        var c = new Color(1f, 1f, 1f, 0f);

        float baseSpeed = 0f;
        float direction = 1f;
        float minAlpha = alpha.x;
        float maxAlpha = alpha.y;

        while(true) {
            // Pulse speed rises as time runs out. With a threshold of 10 and 5 seconds left, the
            // factor is 0.5, halfway from speed.x to speed.y. Lerp clamps the factor to 0..1.
            baseSpeed = Mathf.Lerp(speed.x, speed.y, 1f - mMatchController.timeLeft / indicatorThreshold);

            c.a += baseSpeed * direction * Time.deltaTime;

            // Alpha bounces between alpha.x and alpha.y, reversing direction and clamping at each
            // bound.
            if(c.a >= maxAlpha) {
                direction *= -1f;

                c.a = maxAlpha;
            } else if(c.a <= minAlpha) {
                direction *= -1f;

                c.a = minAlpha;
            }

            setIndicatorsColor(c);

            yield return null;
        }
    }
}
