/*
 * Drives one goal's visuals: a lights animator triggered on a goal, a score digit sprite picked
 * from an array, the digit's rotation and a winner icon.
 */
using UnityEngine;

public class GoalPostBehaviour : MonoBehaviour
{
    public GameObject scoreObject;
    public GameObject starsEffectPlaceholder;
    public int score;
    public Animator lightsAnimator;
    public Sprite[] _scoreSprites;
    public GameObject winnerIcon;

    private SpriteRenderer _scoreSpriteRenderer;

    void Start()
    {
        // SetScore uses this renderer, so Start must run first.
        _scoreSpriteRenderer = scoreObject.GetComponent<SpriteRenderer>();
    }

    public void Blink()
    {
        lightsAnimator.SetTrigger("Goal");
    }

    public void SetScore(int score)
    {
        // A score at or past the sprite count shows sprite 0; with ten sprites, a score of 10
        // shows sprite 0.
        if (score < _scoreSprites.Length)
            _scoreSpriteRenderer.sprite = _scoreSprites[score];
        else
            _scoreSpriteRenderer.sprite = _scoreSprites[0];
    }

    public void SetScoreDigitsRotation(Quaternion rotation)
    {
        scoreObject.transform.rotation = rotation;
    }

    public void SetWinnerIconVisible(bool visible)
    {
        winnerIcon.SetActive(visible);
    }
}
