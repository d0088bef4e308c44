/*
 * Shared game vocabulary: a handler delegate that receives a sender and GameVisualEventArgs, plus
 * enums naming movement, power-ups, weapons, computer-player states, grid cell contents, target
 * distance bands, music fading, playback direction, looping and angle comparison.
 */
using System;
using System.Windows;

namespace SuperShootEmUp.Components
{
    public delegate void GameVisualEventHandler(object sender, GameVisualEventArgs e);

    public enum Moving
    {
        /// <summary>
        /// None is the zero value, so a Moving field left at its default reads as None; WeaponType
        /// and GridElement likewise default to None and Empty.
        /// </summary>
        None,
        Left,
        Right,
        Forward,
        Backward
    }

    public enum PowerupType
    {
        Speed,
        Rocket,
        Energy,
        Wheel,
        Shield
    }

    public enum WeaponType
    {
        None,
        TankShell,
        Rocket,
        MachineGun
    }

    public enum CpuState
    {
        Tracking,
        Moving,
        Engaged,
        Camping,
        SeekingTarget
    }

    public enum GridElement
    {
        Empty,
        Object,
        CampSite,
        Destructable,
        Bonus
    }

    public enum TargetMovePosition
    {
        Close,
        Medium,
        Far
    }

    public enum MusicState
    {
        Stopped,
        FadingIn,
        Playing,
        FadingOut
    }

    public enum PlayState
    {
        Stopped,
        Forward,
        Backward
    }

    public enum LoopState
    {
        PlayOnce,
        Loop
    }

    public enum AngleDifference
    {
        Same,    
        Less,
        More
    }
}
