/*
 * Slides this transform sideways so that one child screen at a time sits where the previous one
 * was. Screens are chosen by child index. Next and Previous start a slide only when none is
 * running, which is shown by a negative ElapsedTime, and only when the index limits allow it.
 * StartAnimation records the start and end x, moves the indices, plays a legacy direction clip and
 * blocks input. Update then eases x along Curve over MaxTime, and EndAnimation fires
 * OnAnimationComplete and unblocks input two frames later. ResetPosition returns to the x captured
 * at the first slide.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

[RequireComponent(typeof(StaticLinearLayout))]
public class ItemScrollAnimation : MonoBehaviour
{
    public bool CanScrollNext
    {
        get
        {
            // The last child is the limit: with 4 children, index 3 returns false.
            return CurrentIndex < transform.childCount - 1;
        }
    }

    public bool CanScrollPrevious
    {
        get
        {
            // At the default index, stepping back depends only on the UnlockSpace tutorial being
            // complete, not on the index being above zero.
            if (CurrentIndex == DefaultIndex)
            {
                return TutorialManager.Instance.IsComplete(Tutorial.TutorialType.UnlockSpace);
            }

            return CurrentIndex > 0;
        }
    }

    public float MaxTime;
    public AnimationCurve Curve;
    public Animation ScreenAnimation;
    public UnityEvent OnAnimationComplete;

    public int CurrentIndex { get; private set; }
    public int DefaultIndex;

    /// <summary>
    /// Null until the first slide, then set once and used by ResetPosition as the home x.
    /// </summary>
    private float? OriginalPosition { get; set; }
    private float ElapsedTime { get; set; }
    private float StartPosition { get; set; }
    private float EndPosition { get; set; }
    private int PreviousIndex { get; set; }

    private void Awake()
    {
        // -1 marks idle; Update, Next and Previous all treat a negative value as no slide running.
        ElapsedTime = -1f;
        OriginalPosition = null;
        CurrentIndex = DefaultIndex;
        PreviousIndex = DefaultIndex;
    }

    public void Next()
    {
        if (ElapsedTime < 0f && CanScrollNext)
        {
            StartAnimation(CurrentIndex + 1);
        }
    }

    public void Previous()
    {
        if (ElapsedTime < 0f && CanScrollPrevious)
        {
            StartAnimation(CurrentIndex - 1);
        }
    }

    public void ResetPosition()
    {
        // Before any slide there is no home x to restore, so the call does nothing.
        if (OriginalPosition.HasValue)
        {
            var position = transform.localPosition;
            position.x = OriginalPosition.Value;
            transform.localPosition = position;

            ElapsedTime = -1f;
            PreviousIndex = DefaultIndex;
            CurrentIndex = DefaultIndex;

            // After a reset only the default screen stays active.
            for (int i = 0; i < transform.childCount; i++)
            {
                var active = i == CurrentIndex;
                transform.GetChild(i).gameObject.SetActive(active);
            }
        }
    }

    private void StartAnimation(int newIndex)
    {
        // Captured only once, so later slides don't move the home position.
        if (!OriginalPosition.HasValue)
        {
            OriginalPosition = transform.localPosition.x;
        }

        var oldScreen = transform.GetChild(CurrentIndex);
        var newScreen = transform.GetChild(newIndex);

        ElapsedTime = 0f;
        StartPosition = transform.localPosition.x;
        // The container moves by the offset between the two children so the new child lands where
        // the old one sat; e.g. start 0, old child at 0 and new child at 800 give an end of -800.
        EndPosition = StartPosition + oldScreen.localPosition.x - newScreen.localPosition.x;
        PreviousIndex = CurrentIndex;
        CurrentIndex = newIndex;

        if (PreviousIndex > CurrentIndex)
        {
            ScreenAnimation.Stop("screen_left_to_right");
            ScreenAnimation.Play("screen_left_to_right");
        }
        else if (CurrentIndex > PreviousIndex)
        {
            ScreenAnimation.Stop("screen_right_to_left");
            ScreenAnimation.Play("screen_right_to_left");
        }

        // The old screen is forced active so it stays visible while it slides out.
        oldScreen.gameObject.SetActive(true);
        // Input stays blocked until ReenableInput runs after the slide ends.
        ClickerGameController.Instance._clickerUIController.BlockInput();
    }

    private void EndAnimation()
    {
        OnAnimationComplete.Invoke();
        // Reset before input returns, so a new slide can start as soon as Next or Previous is
        // called again.
        ElapsedTime = -1f;

        StartCoroutine(ReenableInput());
    }

    private IEnumerator ReenableInput()
    {
        // Waits for two frame ends before unblocking input.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ClickerGameController.Instance._clickerUIController.UnblockInput();
    }

    public void SwapScreens()
    {
        var oldScreen = transform.GetChild(PreviousIndex);
        var newScreen = transform.GetChild(CurrentIndex);
        oldScreen.gameObject.SetActive(false);
        newScreen.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (ElapsedTime >= 0f)
        {
            ElapsedTime += Time.deltaTime;

            // Clamped to 1 so a last frame that overshoots MaxTime still evaluates the curve at t
            // = 1 and ends on EndPosition.
            var position = Mathf.Clamp(ElapsedTime / MaxTime, 0f, 1f);
            var curve = Curve.Evaluate(position);

            var localPosition = transform.localPosition;
            localPosition.x = Mathf.Lerp(StartPosition, EndPosition, curve);
            transform.localPosition = localPosition;

            if (ElapsedTime >= MaxTime)
            {
                EndAnimation();
            }
        }
    }
}
