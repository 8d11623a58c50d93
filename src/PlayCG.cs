/*
 * Lazily created single instance that plays a full-screen movie through Unity's Handheld API.
 */
using UnityEngine;

public class PlayCG
{
    private static PlayCG _instance;
    public static PlayCG Instance
    {
        get
        {
            // The instance is created on first access.
            if (_instance == null) _instance = new PlayCG();
            return _instance;
        }
    }

    public void Play(string name, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
    {
        Handheld.PlayFullScreenMovie(name,
                                     bgColor,
                                     controlMode,
                                     scalingMode);
    }
}
