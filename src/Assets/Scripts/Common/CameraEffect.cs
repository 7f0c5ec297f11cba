[System.Flags]
public enum CameraEffect
{
    None = 0,
    Quake = 1,
}

public enum CameraAnim
{
    Normal,
    FinishHit,
    Fury,
}
