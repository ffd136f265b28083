/*
 * Holds the tuning values that make a ComputerPlayer easier or harder, and builds them from a
 * difficulty level. Most values are single numbers, but SingleRange values hold a pair whose Min
 * applies to slow balls and whose Max applies to fast ones; ComputerPlayer blends them with the
 * ball-speed ratio. The named levels Easy, Medium and Hard map to a scale of 0.4, 0.7 and 1, which
 * FromDifficulty(float) uses to interpolate every value. Impossible and FakeOnline start from
 * scale 1 and then override selected fields.
 */
using System;
using UnityEngine;

/// <summary>
/// A pair of floats blended by a ratio; ComputerPlayer passes the ball-speed ratio, so Min applies
/// at slow speeds and Max at fast ones.
/// </summary>
public struct SingleRange
{
    /// <summary>
    /// Chaining to this() lets a struct constructor assign auto-properties.
    /// </summary>
    public SingleRange(float min, float max)
        : this()
    {
        Min = min;
        Max = max;
    }

    public float Min { get; set; }

    public float Max { get; set; }

    public float Lerp(float ratio)
    {
        // Mathf.Lerp clamps the ratio to [0, 1], so no value falls outside the pair.
        return Mathf.Lerp(Min, Max, ratio);
    }
}

public class ComputerPlayerParameters
{
    public ComputerPlayerParameters()
    {
    }

    public bool MoveInObserveState { get; set; }

    public float MaxVelocity { get; set; }

    public float PredictionDelay { get; set; }

    public float PredictionCorrectionMaxVelocity { get; set; }

    public float PredictionCorrectionFrequency { get; set; }

    public SingleRange PredictionInaccuracyMaxRadius { get; set; }

    public SingleRange PredictionMistakeProbability { get; set; }

    public SingleRange PredictionMistakeMinRadius { get; set; }

    public SingleRange PredictionMistakeMaxRadius { get; set; }

    public SingleRange SpinProbability { get; set; }

    /// <summary>
    /// Each access builds a new Medium instance, so changing it affects no other player.
    /// </summary>
    public static ComputerPlayerParameters Default
    {
        get { return FromDifficulty(DifficultyLevel.Medium); }
    }

    public static ComputerPlayerParameters FromDifficulty(DifficultyLevel difficulty)
    {
        float difficultyScale;

        switch (difficulty)
        {
            case DifficultyLevel.Easy:

                difficultyScale = 0.4f;
                break;

            case DifficultyLevel.Medium:

                difficultyScale = 0.7f;
                break;

            case DifficultyLevel.Hard:

                difficultyScale = 1f;
                break;

            // Scale-1 values with no delay, no inaccuracy and no deliberate mistakes.
            case DifficultyLevel.Impossible:

                var result = FromDifficulty(1f);
                result.PredictionDelay = 0f;
                result.PredictionInaccuracyMaxRadius = Range(0f, 0f);
                result.PredictionMistakeProbability = Range(0f, 0f);

                return result;
            // The mistake probability is drawn once, here, from [0.2, 1) and used for both ball
            // speeds. Each parameter set built at this level therefore has its own fixed error
            // rate, with wide fixed mistake radii and no spins.
            case DifficultyLevel.FakeOnline:

                var r = FromDifficulty(1f);
                r.MaxVelocity = 5f;
                r.PredictionCorrectionFrequency = 140f;
                r.PredictionInaccuracyMaxRadius = Range(0f, 0f);
                float v = UnityEngine.Random.Range(0.2f, 1f);
                r.PredictionMistakeProbability = ComputerPlayerParameters.Range(v, v);
                r.PredictionMistakeMinRadius = ComputerPlayerParameters.Range(3.4f, 3.4f);
                r.PredictionMistakeMaxRadius = ComputerPlayerParameters.Range(6.3f, 6.3f);
                r.SpinProbability = ComputerPlayerParameters.Range(0f, 0f);
                r.MoveInObserveState = true;
                return r;

            // Any level not listed here throws instead of falling back to a default.
            default:

                throw new NotSupportedException(string.Format("Difficulty level {0} not supported.", difficulty));
        }

        return FromDifficulty(difficultyScale);
    }

    /// <summary>
    /// Each value is a Mathf.Lerp between an easy end (scale 0) and a hard end (scale 1). For
    /// Medium (0.7), MaxVelocity = 3.3 + 0.7 × 1.6 = 4.42 and PredictionDelay = 0.12 − 0.7 × 0.095
    /// ≈ 0.054.
    /// </summary>
    public static ComputerPlayerParameters FromDifficulty(float difficulty)
    {
        return new ComputerPlayerParameters
            {
                MoveInObserveState = false,
                MaxVelocity = Mathf.Lerp(3.3f, 4.9f, difficulty),
                PredictionDelay = Mathf.Lerp(0.12f, 0.025f, difficulty),
                PredictionCorrectionMaxVelocity = Mathf.Lerp(2.2f, 6.4f, difficulty),
                PredictionCorrectionFrequency = Mathf.Lerp(8f, 15f, difficulty),
                PredictionInaccuracyMaxRadius = Range(
                    Mathf.Lerp(0.5f, 0.05f, difficulty),
                    Mathf.Lerp(1.5f, 1.1f, difficulty)),
                PredictionMistakeProbability = Range(
                    Mathf.Lerp(0.4f, 0.005f, difficulty),
                    Mathf.Lerp(0.585f, 0.155f, difficulty)),
                PredictionMistakeMinRadius = Range(
                    Mathf.Lerp(2f, 0.5f, difficulty),
                    Mathf.Lerp(3f, 2f, difficulty)),
                PredictionMistakeMaxRadius = Range(
                    Mathf.Lerp(5f, 3f, difficulty),
                    Mathf.Lerp(6f, 5f, difficulty)),
                SpinProbability = Range(
                    Mathf.Lerp(0.2f, 0.4f, difficulty),
                    Mathf.Lerp(0.02f, 0.04f, difficulty))
            };
    }

    public static SingleRange Range(float min, float max)
    {
        return new SingleRange(min, max);
    }
}
