// The start: does the host's part and no more. As the mod loader and the engine do, it creates the
// plugin's [BepInPlugin] class and calls its Awake, which reads and writes
// BepInEx/config/<GUID>.cfg below the working directory. Then it plays the game's actions once for
// the player and, where the game's method is not the player's own, once for a creature, one line
// per action.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;

public static class Program
{
    public static BaseUnityPlugin LoadPlugin()
    {
        Type type = Assembly.Load("PlayerEnhancement").GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
        var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
        type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        return plugin;
    }

    static readonly Player player = new Player();
    static readonly Humanoid creature = new Humanoid();

    static void Both<T>(string action, Func<Humanoid, T> play)
    {
        Console.WriteLine(action + ": player " + play(player) + "; creature " + play(creature));
    }

    static void PlayerOnly<T>(string action, Func<Player, T> play)
    {
        Console.WriteLine(action + ": player " + play(player));
    }

    static string Hit((float damage, float force, float stagger, float stamina) attack)
    {
        return $"damage {attack.damage}, force {attack.force}, stagger {attack.stagger}, stamina {attack.stamina}";
    }

    static string Blocked((float stamina, bool parried) block)
    {
        return $"stamina {block.stamina}, parried {block.parried}";
    }

    static void Main()
    {
        LoadPlugin();

        Console.WriteLine("----------- Super Attack");
        PlayerOnly("draw a bow for 1 s, stamina", Play.DrawBow);
        Both("attack, weapon in right hand", h => Hit(Play.Attack(h, Play.Sword, null)));
        Both("attack, weapon in left hand only", h => Hit(Play.Attack(h, null, Play.Axe)));
        Both("attack, torch in left hand (unarmed)", h => Hit(Play.Attack(h, null, Play.Torch)));
        Both("movement factor while attacking", h => Play.MoveFactor(h, true));
        Both("movement factor outside an attack", h => Play.MoveFactor(h, false));
        Both("block raised 0.2 s before the hit", h => Blocked(Play.Block(h, 0.2f)));
        Both("block raised 0.3 s before the hit", h => Blocked(Play.Block(h, 0.3f)));

        Console.WriteLine("----------- Movement");
        Both("jump, velocity", Play.Jump);
        Both("land after a fall of 2 m, damage", h => Play.Fall(h, 2f));
        Both("land after a fall of 40 m, damage", h => Play.Fall(h, 40f));
        PlayerOnly("run for 1 s, stamina", Play.Run);
        PlayerOnly("crouch for 1 s, stamina", Play.Crouch);
        PlayerOnly("carry too much for 1 s, stamina", Play.Encumbered);
        PlayerOnly("swim for 1 s, stamina", Play.Swim);
        Both("walk speed running", h => Play.Walk(h, running: true));
        Both("walk speed crouching", h => Play.Walk(h, crouching: true));
        Both("walk speed encumbered", h => Play.Walk(h, encumbered: true));
        Both("walk speed swimming", Play.SwimSpeed);
        Both("slide on a wall for 1 s, stamina", Play.Slide);
    }
}
