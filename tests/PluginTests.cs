/*
 * Loads the plugin as the start does and plays the start's actions, asserting the figures for a
 * player and a creature. Load strips every patch under the plugin's id and moves into a new empty
 * temporary directory before loading. Each test therefore begins from unpatched methods and either
 * no settings file or only the text it passes; both steps change process-wide state, hence the
 * serial runs. Settings change either through that text, read during Awake, or through Set after
 * loading; keys ending in * are only ever set through the text.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Xunit;

// Harmony patches are global to the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the plugin as the start does, in a new game folder, and plays the start's
/// actions for a player and a creature.
/// </summary>
public class PluginTests
{
    const string Id = "ellero.ValheimMods.PlayerEnhancement";
    static readonly string ConfigPath = Path.Combine("BepInEx", "config", Id + ".cfg");

    readonly Player player = new Player();
    readonly Humanoid creature = new Humanoid();

    static BaseUnityPlugin Load(string file = null)
    {
        // Without this, the previous test's patches would still be on the game methods.
        new Harmony(Id).UnpatchAll(Id);
        // ConfigPath is relative, so the file is read and written in this new folder.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        if (file != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, file);
        }
        return Program.LoadPlugin();
    }

    static void Set<T>(BaseUnityPlugin plugin, string section, string key, T value)
    {
        // Bind hands back the entry the plugin already bound, so this changes the plugin's own
        // value. The cast there needs T to match the setting's type, hence 2f rather than 2.
        plugin.Config.Bind(section, key, value).Value = value;
    }

    /// <summary>
    /// Plays the action twice: a patched value that was not restored would change the second.
    /// </summary>
    static T Twice<T>(Func<T> play)
    {
        T first = play();
        Assert.Equal(first, play());
        return first;
    }

    static string[] Settings()
    {
        // Only key lines hold " = ", so headers, comments and blank lines are left out.
        return File.ReadAllLines(ConfigPath).Where(line => line.Contains(" = ")).ToArray();
    }

    [Fact]
    public void LoadingWithNoFileWritesEverySettingAndLogsEveryPatch()
    {
        TextWriter output = Console.Out;
        var log = new StringWriter();
        // The stub's Debug.Log writes to standard output, so the patch log lands here until the
        // old writer is restored.
        Console.SetOut(log);
        Load();
        Console.SetOut(output);

        Assert.Equal(18, Settings().Length);
        Assert.Contains("Parry timming = 0.25", Settings());
        Assert.Contains("Fall damage limit * = 100", Settings());
        Assert.Equal(14, log.ToString().Split('\n').Count(line => line.StartsWith("Patched method: ")));
        // 2 / 16 * 100 = 12.5, the same as the unpatched stub gives.
        Assert.Equal(12.5f, Play.Fall(player, 2f));
    }

    [Fact]
    public void DisabledAppliesNoPatchButListsEverySetting()
    {
        Load("[General]\nEnabled = false\n[Super Jump]\nJump force multiplier = 2\n");

        Assert.Empty(new Harmony(Id).GetPatchedMethods());
        Assert.Equal(18, Settings().Length);
        Assert.Contains("Enabled = False", Settings());
        Assert.Equal(10f, Play.Jump(player));
    }

    [Fact]
    public void JumpForceIsReadFromTheFileClampedToItsRange()
    {
        Load("[Super Jump]\nJump force multiplier = 99\n");

        // 99 is clamped to the top of the range, 10, which the rewritten file shows. The player's
        // jump is 10 × 10 = 100, and the creature's 10 is unchanged.
        Assert.Contains("Jump force multiplier = 10", Settings());
        Assert.Equal(100f, Twice(() => Play.Jump(player)));
        Assert.Equal(10f, Play.Jump(creature));
    }

    [Fact]
    public void RangeAttackStaminaScalesTheDraw()
    {
        Set(Load(), "Super Attack", "Range attack stamina multiplier", 2f);

        Assert.Equal(10f, Twice(() => Play.DrawBow(player)));
    }

    [Fact]
    public void MeleeAttackStaminaScalesThePlayersAttack()
    {
        Set(Load(), "Super Attack", "Melee attack stamina multiplier **", 0f);

        Assert.Equal(0f, Play.Attack(player, Play.Sword, null).stamina);
        Assert.Equal(20f, Play.Attack(creature, Play.Sword, null).stamina);
    }

    [Fact]
    public void DamageScalesDamageForceAndStaggerOfThePlayersWeapon()
    {
        Set(Load(), "Super Attack", "General damage multiplier", 2f);

        // The sword's 30, the attack force 20 and the stagger 1 are doubled; attack stamina stays
        // 20.
        Assert.Equal((60f, 40f, 2f, 20f), Twice(() => Play.Attack(player, Play.Sword, null)));
        Assert.Equal((30f, 20f, 1f, 20f), Play.Attack(creature, Play.Sword, null));
    }

    [Fact]
    public void DamageTakesTheRightHandFirstAndSkipsATorch()
    {
        Set(Load(), "Super Attack", "General damage multiplier", 2f);

        Assert.Equal(60f, Play.Attack(player, Play.Sword, Play.Axe).damage);
        // The torch falls through to bare hands, whose default damage 10 is doubled. The torch's
        // own multiplier must still be 1 afterwards.
        Assert.Equal(20f, Twice(() => Play.Attack(player, null, Play.Torch).damage));
        Assert.Equal(1f, Play.Torch.m_shared.m_attack.m_damageMultiplier);
    }

    [Fact]
    public void AttackSpeedFactorScalesThePlayerOnlyWhileAttacking()
    {
        Set(Load(), "Super Attack", "General attack speed factor multiplier", 2f);

        // The attack's 0.5 doubled gives 1; outside an attack the factor is 1 anyway.
        Assert.Equal(1f, Play.MoveFactor(player, true));
        Assert.Equal(1f, Play.MoveFactor(player, false));
        Assert.Equal(0.5f, Play.MoveFactor(creature, true));
    }

    [Fact]
    public void BlockScalesStaminaAndParryTimming()
    {
        BaseUnityPlugin plugin = Load();
        Set(plugin, "Super Attack", "Block stamina multiplier", 2f);
        Set(plugin, "Super Attack", "Parry timming", 0.5f);

        // The drain of 10 is doubled to 20. With a 0.5 s window, 0.3 s parries and 0.6 s does not,
        // while the creature keeps 10 and 0.25 s.
        Assert.Equal((20f, true), Twice(() => Play.Block(player, 0.3f)));
        Assert.Equal((20f, false), Play.Block(player, 0.6f));
        Assert.Equal((10f, false), Play.Block(creature, 0.3f));
        Assert.Equal(0.6f, player.m_blockTimer);
    }

    [Fact]
    public void AllwaysParryParriesALateBlock()
    {
        Set(Load(), "Super Attack", "Allways parry", true);

        Assert.True(Play.Block(player, 3f).parried);
        Assert.False(Play.Block(creature, 3f).parried);
    }

    [Fact]
    public void FallDamageSettingsAreWrittenIntoTheMethodForEveryCharacter()
    {
        Load("[Super Jump]\nFall damage multiplier * = 2\nFall damage limit * = 50\n");

        // 2 / 16 * 100 * 2 = 25; the 40 m fall is capped at the limit, 50.
        Assert.Equal(25f, Play.Fall(player, 2f));
        Assert.Equal(50f, Play.Fall(player, 40f));
        Assert.Equal(25f, Play.Fall(creature, 2f));
    }

    [Fact]
    public void RunStaminaScalesRunning()
    {
        Set(Load(), "Super Speed", "Stamina drain multiplier", 2f);

        Assert.Equal(20f, Twice(() => Play.Run(player)));
    }

    [Fact]
    public void WalkSpeedsScaleRunningCrouchingAndEncumbered()
    {
        BaseUnityPlugin plugin = Load();
        Set(plugin, "Super Speed", "Run speed multiplier", 2f);
        Set(plugin, "Crouching and Encumbered", "Crouching and encumbered speed multiplier", 3f);

        // Run speed 7 doubled gives 14; crouch speed 2 tripled gives 6, whether crouching or
        // encumbered.
        Assert.Equal(14f, Twice(() => Play.Walk(player, running: true)));
        Assert.Equal(6f, Play.Walk(player, crouching: true));
        Assert.Equal(6f, Play.Walk(player, encumbered: true));
        Assert.Equal(7f, Play.Walk(creature, running: true));
        Assert.Equal(2f, Play.Walk(creature, encumbered: true));
    }

    [Fact]
    public void CrouchStaminaScalesCrouchingAndEncumbered()
    {
        Set(Load(), "Crouching and Encumbered", "Crouch stamina drain multiplier", 2f);

        Assert.Equal(10f, Twice(() => Play.Crouch(player)));
        Assert.Equal(20f, Twice(() => Play.Encumbered(player)));
    }

    [Fact]
    public void SwimStaminaScalesTheDrainAtEverySkill()
    {
        Set(Load(), "Super Swim", "Swim stamina drain multiplier", 2f);
        player.m_swimSkill = 0.5f;

        // At skill 0.5 the drain is 5 + (2 - 5) * 0.5 = 3.5 per second, doubled to 7.
        Assert.Equal(7f, Twice(() => Play.Swim(player)));
    }

    [Fact]
    public void SwimSpeedScalesThePlayersSwimming()
    {
        Set(Load(), "Super Swim", "Swim speed multiplier", 2f);

        Assert.Equal(4f, Twice(() => Play.SwimSpeed(player)));
        Assert.Equal(2f, Play.SwimSpeed(creature));
    }

    [Fact]
    public void WallrideStaminaIsWrittenIntoTheMethodForEveryCharacter()
    {
        Load("[Wallride Improvement]\nWallride stamina drain multiplier * = 2.5\n");

        // 10 per second times 2.5.
        Assert.Equal(25f, Play.Slide(player));
        Assert.Equal(25f, Play.Slide(creature));
    }
}
