/*
 * Shows a versus screen with both players' flags, then animates it in and out with a coroutine.
 * Flags come from GameControllerBehaviour.FlagSprites, with the "xx" entry used for missing or
 * unknown codes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class VersusControllerBehaviour : MonoBehaviour
{
    public const string UnknownFlagCode = "xx";

    private const float ShowCoroutineTimeout = 3.5f;
    private const string AnimationActiveControlerProperty = "isActive";

    public Image playerLeftFlag;
    public Image playerRightFlag;

    private Animator _animator;

    public void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public void Show(string playerLeftCountryCode, string playerRightCountryCode)
    {
        // Activated first because StartCoroutine needs an active object.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        Sprite playerLeftFlagAsset;
        // A null or empty code looks up "xx" directly. A code not in the table also falls back to
        // "xx", which must exist or the indexer throws.
        if (!GameControllerBehaviour.FlagSprites.TryGetValue(string.IsNullOrEmpty(playerLeftCountryCode) ? UnknownFlagCode : playerLeftCountryCode, out playerLeftFlagAsset))
        {
            playerLeftFlagAsset = GameControllerBehaviour.FlagSprites[UnknownFlagCode];
        }

        Sprite playerRightFlagAsset;
        if (!GameControllerBehaviour.FlagSprites.TryGetValue(string.IsNullOrEmpty(playerRightCountryCode) ? UnknownFlagCode : playerRightCountryCode, out playerRightFlagAsset))
        {
            playerRightFlagAsset = GameControllerBehaviour.FlagSprites[UnknownFlagCode];
        }

        playerLeftFlag.sprite = playerLeftFlagAsset;
        playerRightFlag.sprite = playerRightFlagAsset;

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "Show(): Sprite loaded");

        StartCoroutine(AnimateVersus());
    }

    private IEnumerator AnimateVersus()
    {
        // isActive turns true 3.5 s after Show and false 3.5 s later, 7 s in all. The first wait
        // also lets Start assign _animator on a just-activated object.
        yield return new WaitForSeconds(ShowCoroutineTimeout);
        _animator.SetBool(AnimationActiveControlerProperty, true);
        yield return new WaitForSeconds(ShowCoroutineTimeout);
        _animator.SetBool(AnimationActiveControlerProperty, false);
    }
}
