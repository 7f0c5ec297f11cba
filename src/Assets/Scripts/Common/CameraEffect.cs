/// <summary>
/// Camera effect flags, combinable, and the camera animations to play.
/// </summary>
[System.Flags]
public enum CameraEffect
{
    Quake = 1,
}

public enum CameraAnim
{
    Normal,
    FinishHit,
    Fury,
}
