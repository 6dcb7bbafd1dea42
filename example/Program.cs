// The start: `dotnet run --project example -- <scene>` plays the host for one component; with no
// scene it lists them.
using System;
using System.Collections.Generic;

/// <summary>
/// Maps each scene name to a one-line description and the Scenes method that plays it, then runs
/// the one named by the first argument. With no argument it lists every scene and exits with 0.
/// With an unknown name it prints that name, lists the scenes and exits with 1. A known name runs
/// its scene and exits with 0.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keys use the Dictionary's default comparer, so matching is ordinal and case-sensitive: "AT4"
    /// does not find "at4". Item1 of each value is the description and Item2 is the action.
    /// </summary>
    private static readonly Dictionary<string, (string, Action)> s_scenes = new Dictionary<string, (string, Action)>
    {
        ["ladder"] = ("ladder sight turning with the scope's zero index", Scenes.LadderScene),
        ["stockfix"] = ("shoulder stock put back after the host clears it", Scenes.StockFixScene),
        ["at4"] = ("launcher armed by its lever, fired, then destroyed out of the hand", Scenes.AT4Scene),
        ["arwen"] = ("five-chamber revolving launcher: fire, safety, loading, spinning, save", Scenes.ArwenScene),
        ["boltrelease"] = ("closed-bolt release button: slaps, cooldown, direction, grab and click", Scenes.BoltReleaseScene),
        ["boltcatch"] = ("closed-bolt catch from the handle hand or the firing hand; chamber access", Scenes.BoltCatchScene),
        ["bayonet"] = ("folding bayonet deployed and stowed", Scenes.BayonetScene),
        ["hammer"] = ("hammer-fired under-barrel gun: cock, fire, reset", Scenes.HammerScene),
        ["betty"] = ("bouncing mine: pin, stick, arm, launch on a Sosig, explode", Scenes.BettyScene),
        ["semtex"] = ("sticky grenade: lever, throw, stick to a Sosig, beeps, explosion", Scenes.SemtexScene),
        ["nammo"] = ("stackable grenade: dock, refuse, detach, save, throw, scaled explosion", Scenes.NammoScene),
        ["landmine"] = ("land mine: fuse, plant, arm, proximity, damage", Scenes.LandmineScene),
        ["stickymine"] = ("sticky proximity mine: stick, scan by IFF, detonate", Scenes.StickyMineScene),
        ["caltrops"] = ("caltrop dispenser scattering caltrops that hurt Sosigs", Scenes.CaltropScene),
        ["at4sight"] = ("launcher sight cover dragged up", Scenes.AT4SightScene),
    };

    public static int Main(string[] args)
    {
        if (args.Length == 0 || !s_scenes.ContainsKey(args[0]))
        {
            // The "unknown scene" line appears only when a name was actually given.
            if (args.Length > 0) Console.WriteLine("unknown scene: " + args[0]);
            Console.WriteLine("scenes:");
            foreach (KeyValuePair<string, (string, Action)> scene in s_scenes) Console.WriteLine("  " + scene.Key + " - " + scene.Value.Item1);
            // The exit code tells a bare listing (0) apart from a failed lookup (1).
            return args.Length == 0 ? 0 : 1;
        }
        // Only args[0] is read, and any further arguments are ignored.
        s_scenes[args[0]].Item2();
        return 0;
    }
}
