/*
 * Binds BepInEx config entries for movement, stamina, combat and fall behaviour, then, when
 * enabled, applies every Harmony patch in this assembly and logs what was patched. Most patches
 * share one pattern: for players, a prefix saves a game field or argument into __state and
 * multiplies it by a config value, the original runs with the scaled value, and the postfix writes
 * the saved value back so the scaling does not pile up across calls. Two transpilers instead
 * rewrite float constants once, at patch time. Every patch reads the static entries, so they must
 * be bound before PatchAll.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;


namespace ellero.ValheimMods.PlayerEnhancement
{
    [BepInPlugin(PluginInfo.PLUGIN_ID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Read once in Awake; when false, no patch is applied for the session, and changing it
        /// takes effect only on the next start.
        /// </summary>
        private static ConfigEntry<bool> modEnabled;
        /// <summary>
        /// Created only when the mod is enabled and stays null otherwise; its id is the plugin id.
        /// </summary>
        private static Harmony harmony;
        const bool debug = true;

        // Super Attack        
        private static ConfigEntry<float> holdStaminaMultiplier, attackStaminaMultiplier, generalDamageMultiplier, generalAttackSpeedMultiplier, generalAttackSpeedFactorMultiplier, blockStaminaMultiplier, parryTimming;
        /// <summary>
        /// When true, every player block takes the short-timer branch in BlockAttack_Patch
        /// regardless of the measured block timer.
        /// </summary>
        private static ConfigEntry<bool> allwaysParry;

        // Super Jump
        private static ConfigEntry<float> fallDamageMultiplier, fallDamageLimit, jumpForceMultiplier;
        
        // Super Speed
        private static ConfigEntry<float> staminaDrainMultiplier, runSpeedMultiplier;

        // Crouching and Encumbered
        private static ConfigEntry<float> crouchingStaminaDrainMultiplier, crouchingSpeedMultiplier;

        // Super Swim
        private static ConfigEntry<float> swimStaminaDrainMultiplier, swimSpeedMultiplier;

        // Wallride Improvement
        private static ConfigEntry<float> wallRideStaminaDrainMultiplier;      

        /// <summary>
        /// Each section helper binds only its own keys, so they can be called in any order.
        /// </summary>
        void InitModConfig()
        {
            SuperJumpConfig();
            SuperSpeedConfig();
            SuperSwimConfig();
            CrouchAndEncumberConfig();
            WallrideImprovementConfig();
            SuperAttackConfig();
        }

        // Awake is called when your plugin is created. Use this to set up your mod.
        void Awake()
        {
            // Defaults to true; only the value read here decides whether patches are applied for
            // this session.
            modEnabled = Config.Bind("General", "Enabled", true);
            // Runs before the enabled check so every entry appears in the config file even when
            // the mod is disabled; the patches dereference these static entries, so this must also
            // precede PatchAll.
            InitModConfig();
            if (!modEnabled.Value)
            {
                return;
            }

            // The plugin id doubles as the Harmony id that owns all patches applied below.
            harmony = new Harmony(PluginInfo.PLUGIN_ID);
            // Applies every [HarmonyPatch] class nested in Plugin, including both transpilers,
            // which capture their config values at this moment.
            harmony.PatchAll(Assembly.GetExecutingAssembly());

            // Runs whenever patching happened, listing each patched method in the Unity log.
            HarmonyDebugUtil.LogPatchedMethods(harmony);
        }

        /// <summary>
        /// Returns a fresh array each call; the tag marks entries whose values a transpiler bakes
        /// into IL, so edits only apply once the game patches again on the next start.
        /// </summary>
        private string [] ResetRequiredTags()
        {
            return new string[] { "reset" };
        }

        /// <summary>
        /// Binds the Super Attack section: multipliers used by the attack-input, stamina,
        /// StartAttack, attack-movement and BlockAttack patches, plus the parry timing threshold
        /// and its always-parry override.
        /// </summary>
        private void SuperAttackConfig()
        {            
            ConfigDefinition holdStaminaMultiplierDef = new ConfigDefinition("Super Attack", "Range attack stamina multiplier");
            // The range bounds the values the entry accepts; the patches multiply by the value, so
            // 0 makes the scaled quantity 0 and 1 leaves it unchanged.
            AcceptableValueRange<float> holdStaminaMultiplierValues = new AcceptableValueRange<float>(0, 10);
            ConfigDescription holdStaminaMultiplierDesc = new ConfigDescription("Set 0 to not consume stamina while aiming.", holdStaminaMultiplierValues);

            ConfigDefinition attackStaminaMultiplierDef = new ConfigDefinition("Super Attack", "Melee attack stamina multiplier **");
            AcceptableValueRange<float> attackStaminaMultiplierValues = new AcceptableValueRange<float>(0, 10);
            ConfigDescription attackStaminaMultiplierDesc = new ConfigDescription("Set 0 to not consume stamina while attacking. **Ooze bomb included", attackStaminaMultiplierValues);

            ConfigDefinition generalDamageMultiplierDef = new ConfigDefinition("Super Attack", "General damage multiplier");
            AcceptableValueRange<float> generalDamageMultiplierValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription generalDamageMultiplierDesc = new ConfigDescription("Set 0 to not consume stamina while attacking.", generalDamageMultiplierValues);

            ConfigDefinition generalAttackSpeedMultiplierDef = new ConfigDefinition("Super Attack", "General attack speed multiplier");
            AcceptableValueRange<float> generalAttackSpeedMultiplierValues = new AcceptableValueRange<float>(0.1f, 25);
            ConfigDescription generalAttackSpeedMultiplierDesc = new ConfigDescription("Sets a multiplier to the attack speed. DISABLED", generalAttackSpeedMultiplierValues);

            ConfigDefinition generalAttackSpeedFactorMultiplierDef = new ConfigDefinition("Super Attack", "General attack speed factor multiplier");
            // Multiplies the movement factor returned while a player is attacking; 0 gives 0, 2
            // doubles it.
            AcceptableValueRange<float> generalAttackSpeedFactorMultiplierValues = new AcceptableValueRange<float>(0, 5);
            ConfigDescription generalAttackSpeedFactorMultiplierDesc = new ConfigDescription("Sets the speed reduction of the player while performs an attack.", generalAttackSpeedFactorMultiplierValues);

            ConfigDefinition blockStaminaMultiplierDef = new ConfigDefinition("Super Attack", "Block stamina multiplier");
            AcceptableValueRange<float> blockStaminaMultiplierValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription blockStaminaMultiplierDesc = new ConfigDescription("Set 0 to not consume stamina while blocking.", blockStaminaMultiplierValues);

            ConfigDefinition parryTimmingDef = new ConfigDefinition("Super Attack", "Parry timming");
            // Compared against the game's block timer in BlockAttack_Patch; with the default 0.25,
            // a timer of 0.2 takes the short branch and 0.3 does not.
            AcceptableValueRange<float> parryTimmingValues = new AcceptableValueRange<float>(0, 5);
            ConfigDescription parryTimmingDesc = new ConfigDescription("Adjust the time parry will be successful.", parryTimmingValues);

            ConfigDefinition allwaysParryDef = new ConfigDefinition("Super Attack", "Allways parry");
            ConfigDescription allwaysParryDesc = new ConfigDescription("Adjust the time parry will be successful." );

            holdStaminaMultiplier = Config.Bind(holdStaminaMultiplierDef, 1.0f, holdStaminaMultiplierDesc);
            attackStaminaMultiplier = Config.Bind(attackStaminaMultiplierDef, 1.0f, attackStaminaMultiplierDesc);
            generalDamageMultiplier = Config.Bind(generalDamageMultiplierDef, 1.0f, generalDamageMultiplierDesc);
            generalAttackSpeedFactorMultiplier = Config.Bind(generalAttackSpeedFactorMultiplierDef, 1.0f, generalAttackSpeedFactorMultiplierDesc);
            blockStaminaMultiplier = Config.Bind(blockStaminaMultiplierDef, 1.0f, blockStaminaMultiplierDesc);
            // Even at this default, BlockAttack_Patch still replaces the timer with one of its two
            // fixed values for every player block.
            parryTimming = Config.Bind(parryTimmingDef, 0.25f, parryTimmingDesc);
            allwaysParry = Config.Bind(allwaysParryDef, false, allwaysParryDesc);
        }

        /// <summary>
        /// Binds the Super Jump section; the two fall-damage entries feed
        /// UpdateGroundContact_Patch's transpiler and the jump entry feeds Jump_Patch.
        /// </summary>
        private void SuperJumpConfig()
        {
            ConfigDefinition fallDamageMultiplierDef = new ConfigDefinition("Super Jump", "Fall damage multiplier *");
            AcceptableValueRange<float> fallDamageMultiplierValues = new AcceptableValueRange<float>(0, 50);
            ConfigDescription fallDamageMultiplierDesc = new ConfigDescription("Set 0 to not recieve fall damage. *RESET REQUIRED", fallDamageMultiplierValues, ResetRequiredTags());

            ConfigDefinition fallDamageLimitDef = new ConfigDefinition("Super Jump", "Fall damage limit *");
            // The limit replaces the literal 100 directly and also scales the literal 16
            // proportionally.
            AcceptableValueRange<float> fallDamageLimitValues = new AcceptableValueRange<float>(0, 1000);
            ConfigDescription fallDamageLimitDesc = new ConfigDescription("Max fall damage. *RESET REQUIRED", fallDamageLimitValues, ResetRequiredTags());

            ConfigDefinition jumpForceMultiplierDef = new ConfigDefinition("Super Jump", "Jump force multiplier");
            AcceptableValueRange<float> jumpForceMultiplierValues = new AcceptableValueRange<float>(0, 10);
            ConfigDescription jumpForceMultiplierDesc = new ConfigDescription("Set 0 to not be able to jump.", jumpForceMultiplierValues);

            // With these defaults the fall-damage transpiler writes back 16 and 100 unchanged (16
            // × 100 / 100 / 1 = 16), so the patched method behaves as before.
            fallDamageMultiplier = Config.Bind(fallDamageMultiplierDef, 1.0f, fallDamageMultiplierDesc);
            fallDamageLimit = Config.Bind(fallDamageLimitDef, 100.0f, fallDamageLimitDesc);
            jumpForceMultiplier = Config.Bind(jumpForceMultiplierDef, 1.0f, jumpForceMultiplierDesc);
        }

        /// <summary>
        /// Binds the Super Speed section, read by CheckRun_Patch for run stamina drain and
        /// UpdateWalking_Patch for run speed.
        /// </summary>
        private void SuperSpeedConfig() {
            ConfigDefinition staminaDrainDef = new ConfigDefinition("Super Speed", "Stamina drain multiplier");
            AcceptableValueRange<float> staminaDrainValues = new AcceptableValueRange<float>(0, 12.5f);
            ConfigDescription staminaDrainDesc = new ConfigDescription("Set 0 to not get tired for running.", staminaDrainValues);
            ConfigDefinition runSpeedMultiplierDef = new ConfigDefinition("Super Speed", "Run speed multiplier");
            AcceptableValueRange<float> runSpeedMultiplierValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription runSpeedMultiplierDesc = new ConfigDescription("Set 0 to not be able to run.", runSpeedMultiplierValues);
            staminaDrainMultiplier = Config.Bind(staminaDrainDef, 1.0f, staminaDrainDesc);
            runSpeedMultiplier = Config.Bind(runSpeedMultiplierDef, 1.0f, runSpeedMultiplierDesc);
        }

        /// <summary>
        /// Binds the crouch section; the stamina entry is shared by OnSneaking_Patch and
        /// UpdateStats_Patch (encumbered drain), and the speed entry scales crouch speed in
        /// UpdateWalking_Patch.
        /// </summary>
        private void CrouchAndEncumberConfig()
        {
            ConfigDefinition crouchingStaminaDrainDef = new ConfigDefinition("Crouching and Encumbered", "Crouch stamina drain multiplier");
            AcceptableValueRange<float> crouchingStaminaDrainValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription crouchingStaminaDrainDesc = new ConfigDescription("Set 0 to not get tired for crouching.", crouchingStaminaDrainValues);            
            ConfigDefinition crouchingSpeedMultiplierDef = new ConfigDefinition("Crouching and Encumbered", "Crouching and encumbered speed multiplier");
            AcceptableValueRange<float> crouchingSpeedMultiplierValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription crouchingSpeedMultiplierDesc = new ConfigDescription("Set 0 to not be able to crouch or move while encumbered.", crouchingSpeedMultiplierValues);
            crouchingStaminaDrainMultiplier = Config.Bind(crouchingStaminaDrainDef, 1.0f, crouchingStaminaDrainDesc);
            crouchingSpeedMultiplier = Config.Bind(crouchingSpeedMultiplierDef, 1.0f, crouchingSpeedMultiplierDesc);
        }

        /// <summary>
        /// Binds the Super Swim section: one drain factor applied to both swim drain fields in
        /// OnSwiming_Patch, and one factor for swim speed in UpdateSwiming_Patch.
        /// </summary>
        private void SuperSwimConfig()
        {
            ConfigDefinition swimStaminaDrainDef = new ConfigDefinition("Super Swim", "Swim stamina drain multiplier");
            AcceptableValueRange<float> swimStaminaDrainValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription swimStaminaDrainDesc = new ConfigDescription("Set 0 to not get tired for swimming.", swimStaminaDrainValues);
            ConfigDefinition swimSpeedMultiplierDef = new ConfigDefinition("Super Swim", "Swim speed multiplier");
            AcceptableValueRange<float> swimSpeedMultiplierValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription swimSpeedMultiplierDesc = new ConfigDescription("Set 0 to not be able to swim.", swimSpeedMultiplierValues);
            swimStaminaDrainMultiplier = Config.Bind(swimStaminaDrainDef, 1.0f, swimStaminaDrainDesc);
            swimSpeedMultiplier = Config.Bind(swimSpeedMultiplierDef, 1.0f, swimSpeedMultiplierDesc);
        }

        /// <summary>
        /// Binds the single wall-ride entry, consumed only by ApplySlide_Patch's transpiler and
        /// therefore tagged as needing a reset.
        /// </summary>
        private void WallrideImprovementConfig()
        {
            ConfigDefinition wallRideStaminaDrainDef = new ConfigDefinition("Wallride Improvement", "Wallride stamina drain multiplier *");
            AcceptableValueRange<float> wallRideStaminaDrainValues = new AcceptableValueRange<float>(0, 25);
            ConfigDescription wallRideStaminaDrainDesc = new ConfigDescription("Set 0 to not get tired for wallriding. *RESET REQUIRED", wallRideStaminaDrainValues, ResetRequiredTags());
            wallRideStaminaDrainMultiplier = Config.Bind(wallRideStaminaDrainDef, 1.0f, wallRideStaminaDrainDesc);
        }


        // Player Attack Input
        [HarmonyPatch(typeof(Player), "PlayerAttackInput")]
        static class PlayerAttackInput_Patch
        {
            /// <summary>
            /// Scales the dt argument the original method receives, only for players, keeping the
            /// unscaled dt in __state. Example: dt 0.02 with multiplier 0.5 runs the method with
            /// 0.01, and 0 runs it with 0.
            /// </summary>
            static void Prefix(Character __instance, ref float dt, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = dt;
                    dt *= holdStaminaMultiplier.Value;
                }
            }
            /// <summary>
            /// Puts the saved dt back into the argument after the original has run; uses the same
            /// IsPlayer check as the prefix, the only case where __state was written.
            /// </summary>
            static void Postfix(Character __instance, ref float dt, float __state)
            {
                if (__instance.IsPlayer())
                {
                    dt = __state;
                }
            }
        }

        // Stamina Usage
        [HarmonyPatch(typeof(Attack), "GetStaminaUsage")]
        static class GetStaminaUsage_Patch
        {
            /// <summary>
            /// Scales the attack's stamina field while GetStaminaUsage runs, storing the original
            /// in __state; e.g. stamina 20 with multiplier 0.5 is used as 10.
            /// </summary>
            static void Prefix(Attack __instance, Humanoid ___m_character, ref float ___m_attackStamina, ref float __state)
            {
                if (___m_character.IsPlayer())
                {
                    __state = ___m_attackStamina;
                    ___m_attackStamina *= attackStaminaMultiplier.Value;
                }
            }
            /// <summary>
            /// Restores the field; without this, each call would multiply again, so 20 would become
            /// 10, then 5, and so on.
            /// </summary>
            static void Postfix(Attack __instance, Humanoid ___m_character, ref float ___m_attackStamina, float __state)
            {
                if (___m_character.IsPlayer())
                {
                    ___m_attackStamina = __state;
                }
            }
        }

        // Attack
        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        static class StartAttack_Patch
        {
            /// <summary>
            /// Carries the three original attack multipliers and which slot was scaled from the
            /// prefix to the postfix of the same call.
            /// </summary>
            class State
            {
                public float m_damageMultiplier;
                public float m_forceMultiplier;
                public float m_staggerMultiplier;
                public int __case;
            };

            /// <summary>
            /// Picks which item the attack scaling applies to, in priority order: a right-hand
            /// weapon (0), else a left-hand weapon that is not a torch (1), else the unarmed weapon
            /// if present (2), else -1. With weapons in both hands the right one wins and the
            /// result is 0.
            /// </summary>
            static int GetCurrentWeaponCase(ItemDrop.ItemData rightItem, ItemDrop.ItemData leftItem, ItemDrop unarmedWeapon)
            {
                if (rightItem != null && rightItem.IsWeapon())
                {
                    return 0;
                }
                else if (leftItem != null && leftItem.IsWeapon() && (leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch))
                {
                    return 1;
                }
                else if (unarmedWeapon)
                {
                    // Reached only when the unarmed ItemDrop passes Unity's truth test, which
                    // fails for null or destroyed objects.
                    return 2;
                }
                else { return -1; }
            }
            
            /// <summary>
            /// Snapshots the item's attack damage, force and stagger multipliers with the case,
            /// then scales all three by the general damage multiplier. Example: damage 1.5 with
            /// multiplier 2 becomes 3, and the snapshot keeps 1.5 for the postfix.
            /// </summary>
            static State ApplyMultipliers(ref ItemDrop.ItemData itemData, int _case)
            {
                State state = new State
                {
                    m_damageMultiplier = itemData.m_shared.m_attack.m_damageMultiplier,
                    m_forceMultiplier = itemData.m_shared.m_attack.m_forceMultiplier,
                    m_staggerMultiplier = itemData.m_shared.m_attack.m_staggerMultiplier,
                    __case = _case
                };
                itemData.m_shared.m_attack.m_damageMultiplier *= generalDamageMultiplier.Value;
                itemData.m_shared.m_attack.m_forceMultiplier *= generalDamageMultiplier.Value;
                itemData.m_shared.m_attack.m_staggerMultiplier *= generalDamageMultiplier.Value;
                return state;
            }
            
            /// <summary>
            /// Only players are scaled; when no weapon case matches (-1) the switch does nothing
            /// and __state stays null, which tells the postfix to skip restoring.
            /// </summary>
            static void Prefix(Humanoid __instance, ref ItemDrop.ItemData ___m_rightItem, ref ItemDrop.ItemData ___m_leftItem, ref ItemDrop ___m_unarmedWeapon, ref State __state)
            {
                if (__instance.IsPlayer())
                {
                    int _case = GetCurrentWeaponCase(___m_rightItem, ___m_leftItem, ___m_unarmedWeapon);
                    switch (_case) {
                        case 0:
                            __state = ApplyMultipliers(ref ___m_rightItem, 0);                            
                            break;
                        case 1:
                            __state = ApplyMultipliers(ref ___m_leftItem, 1);                            
                            break;
                        case 2:
                            // The unarmed case scales the ItemData held inside the unarmed
                            // ItemDrop rather than a hand slot.
                            __state = ApplyMultipliers(ref ___m_unarmedWeapon.m_itemData, 2);
                            break;
                    }
                }
            }
            
            /// <summary>
            /// Writes back the snapshot values exactly, undoing the scaling whatever the multiplier
            /// was.
            /// </summary>
            static void RestoreMultipliers(ref ItemDrop.ItemData itemData, State state)
            {
                itemData.m_shared.m_attack.m_damageMultiplier = state.m_damageMultiplier;
                itemData.m_shared.m_attack.m_forceMultiplier = state.m_forceMultiplier;
                itemData.m_shared.m_attack.m_staggerMultiplier = state.m_staggerMultiplier;
            }

            /// <summary>
            /// Does not test IsPlayer: a null __state already marks calls the prefix left alone. It
            /// restores the slot recorded in __case instead of recomputing the case, so the same
            /// slot the prefix scaled is the one restored.
            /// </summary>
            static void Postfix(Humanoid __instance, ref ItemDrop.ItemData ___m_rightItem, ref ItemDrop.ItemData ___m_leftItem, ref ItemDrop ___m_unarmedWeapon, State __state)
            {
                if (__state != null)
                {
                    switch (__state.__case)
                    {
                        case 0:                            
                            RestoreMultipliers(ref ___m_rightItem, __state);                            
                            break;
                        case 1:
                            RestoreMultipliers(ref ___m_leftItem, __state);                        
                            break;
                        case 2:
                            RestoreMultipliers(ref ___m_unarmedWeapon.m_itemData, __state);
                            break;
                    }
                }
            }
        }

        // Attack Speed
        [HarmonyPatch(typeof(Humanoid), "GetAttackSpeedFactorMovement")]
        static class GetAttackSpeedFactorMovement_Patch
        {
            /// <summary>
            /// Postfix only, so nothing needs restoring: it scales the returned factor for a player
            /// currently in an attack. Example: a factor of 0.5 with multiplier 2 returns 1.0;
            /// outside attacks the result is untouched.
            /// </summary>
            static void Postfix(Humanoid __instance, ref float __result)
            {
                if (__instance.IsPlayer() && __instance.InAttack())
                {
                    __result *= generalAttackSpeedFactorMultiplier.Value;
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        static class BlockAttack_Patch
        {
            /// <summary>
            /// Original block stamina drain and block timer, carried from prefix to postfix.
            /// </summary>
            class State
            {
                public float m_blockStaminaDrain;
                public float m_blockTimer;
            };
            /// <summary>
            /// For players, saves both fields, scales block stamina drain, then replaces the timer
            /// with one of two fixed values: 0.125 when the measured timer is below the configured
            /// parry timing or always-parry is on, otherwise 1.0. Example with timing 0.25: timer
            /// 0.1 becomes 0.125 and timer 0.4 becomes 1.0; with always-parry set, 0.4 also becomes
            /// 0.125.
            /// </summary>
            static void Prefix(Humanoid __instance, ref float ___m_blockStaminaDrain, ref float ___m_blockTimer, ref State __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = new State
                    {
                        m_blockStaminaDrain = ___m_blockStaminaDrain,
                        m_blockTimer = ___m_blockTimer
                    };
                    
                    ___m_blockStaminaDrain *= blockStaminaMultiplier.Value;
                    if (((___m_blockTimer < parryTimming.Value)) || allwaysParry.Value)
                    {
                        ___m_blockTimer = 0.125f;
                    }
                    else
                    {
                        ___m_blockTimer = 1.0f;
                    }
                }
            }
            /// <summary>
            /// Restores both fields; must keep the same IsPlayer condition as the prefix, because
            /// __state is only created there and would be null otherwise.
            /// </summary>
            static void Postfix(Humanoid __instance, ref float ___m_blockStaminaDrain, ref float ___m_blockTimer, State __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_blockStaminaDrain = __state.m_blockStaminaDrain;
                    ___m_blockTimer = __state.m_blockTimer;
                }
            }
        }        
        
        [HarmonyPatch(typeof(Character), "Jump")]
        static class Jump_Patch
        {
            /// <summary>
            /// Scales the jump force field for the duration of Jump. Example: a force of 8 with
            /// multiplier 1.5 jumps with 12; 0 jumps with 0.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_jumpForce, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = ___m_jumpForce;
                    ___m_jumpForce *= jumpForceMultiplier.Value;
                }
            }
            /// <summary>
            /// Restoring matters because the field persists: without it, repeated jumps at 1.5
            /// would go 8, 12, 18 and keep growing.
            /// </summary>
            static void Postfix(Character __instance, ref float ___m_jumpForce, float __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_jumpForce = __state;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateGroundContact")]
        static class UpdateGroundContact_Patch
        {
            /// <summary>
            /// Rewrites float constants in the method's IL once, when PatchAll runs, so the config
            /// values are read only then and later edits need a restart. There is no player check,
            /// so the change applies to every Character that runs this method.
            /// </summary>
            [HarmonyTranspiler]
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction ci in instructions)
                {
                    // Every ldc.r4 16 in the method is replaced, not just the first.
                    if (ci.opcode == OpCodes.Ldc_R4 && ci.OperandIs(16.0f))
                    {
                        // New value = 16 × limit / 100 / multiplier. Limit 100 with multiplier 2
                        // gives 8; limit 200 with multiplier 1 gives 32; multiplier 0 gives
                        // positive infinity, or NaN if the limit is also 0, since float division
                        // does not throw.
                        ci.operand = 16.0f * fallDamageLimit.Value / 100.0f / fallDamageMultiplier.Value;
                    }
                    else if (ci.opcode == OpCodes.Ldc_R4 && ci.OperandIs(100.0f))
                    {
                        // Each instruction is checked once and the branches are exclusive, so a 16
                        // rewritten to exactly 100 (limit 625, multiplier 1) is not rewritten
                        // again.
                        ci.operand = fallDamageLimit.Value;
                    }
                    // Every instruction is yielded, changed or not, so the instruction count and
                    // branch targets stay the same.
                    yield return ci;
                }
            }
        }

        // Stamina drain when running
        [HarmonyPatch(typeof(Player), "CheckRun")]
        static class CheckRun_Patch
        {
            /// <summary>
            /// Scales run stamina drain only while CheckRun executes; the original value rides in
            /// __state.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_runStaminaDrain, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = ___m_runStaminaDrain;
                    ___m_runStaminaDrain *= staminaDrainMultiplier.Value;
                }
            }
            /// <summary>
            /// Restores the drain so the multiplier is applied fresh each call instead of
            /// compounding.
            /// </summary>
            static void Postfix(Character __instance, ref float ___m_runStaminaDrain, float __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_runStaminaDrain = __state;
                }
            }
        }

        // Stamina drain when crouch
        [HarmonyPatch(typeof(Player), "OnSneaking")]
        static class OnSneaking_Patch
        {
            /// <summary>
            /// Crouch stamina drain uses the same multiplier as encumbered drain in
            /// UpdateStats_Patch; e.g. 0.5 halves both.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_sneakStaminaDrain, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = ___m_sneakStaminaDrain;
                    ___m_sneakStaminaDrain *= crouchingStaminaDrainMultiplier.Value;
                }
            }
            static void Postfix(Character __instance, ref float ___m_sneakStaminaDrain, float __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_sneakStaminaDrain = __state;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateWalking")]
        static class UpdateWalking_Patch
        {
            /// <summary>
            /// Original run and crouch speeds, restored after UpdateWalking returns.
            /// </summary>
            class State
            {
                public float m_runSpeed;
                public float m_crouchSpeed;
            };
            /// <summary>
            /// Scales run speed and crouch speed independently for the call; e.g. run multiplier 2
            /// with crouch multiplier 0 doubles run speed and makes crouch speed 0.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_runSpeed, ref float ___m_crouchSpeed, ref State __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = new State
                    {
                        m_runSpeed = ___m_runSpeed,
                        m_crouchSpeed = ___m_crouchSpeed
                    };
                    ___m_runSpeed *= runSpeedMultiplier.Value;
                    ___m_crouchSpeed *= crouchingSpeedMultiplier.Value;
                }
            }
            /// <summary>
            /// Dereferences __state, so it relies on the prefix having created it under the same
            /// IsPlayer check.
            /// </summary>
            static void Postfix(Character __instance, ref float ___m_runSpeed, ref float ___m_crouchSpeed, State __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_runSpeed = __state.m_runSpeed;
                    ___m_crouchSpeed = __state.m_crouchSpeed;
                }
            }
        }

        // Stamina drain when encumbered
        [HarmonyPatch(typeof(Player), "UpdateStats")]
        static class UpdateStats_Patch
        {
            /// <summary>
            /// Encumbered drain is scaled by the crouch stamina multiplier rather than a separate
            /// entry, so one setting controls both.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_encumberedStaminaDrain, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = ___m_encumberedStaminaDrain;
                    ___m_encumberedStaminaDrain *= crouchingStaminaDrainMultiplier.Value;
                }
            }
            /// <summary>
            /// Restores the encumbered drain after each stats update so it does not compound.
            /// </summary>
            static void Postfix(Character __instance, ref float ___m_encumberedStaminaDrain, float __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_encumberedStaminaDrain = __state;
                }
            }
        }

        // Stamina drain when swimming
        [HarmonyPatch(typeof(Player), "OnSwiming")]
        static class OnSwiming_Patch
        {
            /// <summary>
            /// Original values of both swim drain fields.
            /// </summary>
            class State
            {
                public float m_swimStaminaDrainMinSkill;
                public float m_swimStaminaDrainMaxSkill;
            };
            /// <summary>
            /// Applies one multiplier to both swim drain fields, keeping their ratio; e.g. values 6
            /// and 2 with multiplier 0.5 become 3 and 1 for this call.
            /// </summary>
            static void Prefix(Player __instance, ref float ___m_swimStaminaDrainMinSkill, ref float ___m_swimStaminaDrainMaxSkill, ref State __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = new State
                    {
                        m_swimStaminaDrainMinSkill = ___m_swimStaminaDrainMinSkill,
                        m_swimStaminaDrainMaxSkill = ___m_swimStaminaDrainMaxSkill
                    };
                    ___m_swimStaminaDrainMinSkill *= swimStaminaDrainMultiplier.Value;
                    ___m_swimStaminaDrainMaxSkill *= swimStaminaDrainMultiplier.Value;
                }
            }
            /// <summary>
            /// Takes Character while the prefix takes Player; both receive the same instance, and
            /// the IsPlayer check matches the prefix so __state is non-null here.
            /// </summary>
            static  void Postfix(Character __instance, ref float ___m_swimStaminaDrainMinSkill, ref float ___m_swimStaminaDrainMaxSkill, State __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_swimStaminaDrainMinSkill = __state.m_swimStaminaDrainMinSkill;
                    ___m_swimStaminaDrainMaxSkill = __state.m_swimStaminaDrainMaxSkill;
                }
            }
        }

        // Swiming speed
        [HarmonyPatch(typeof(Character), "UpdateSwiming")]
        static class UpdateSwiming_Patch
        {
            /// <summary>
            /// Scales swim speed for the call; multiplier 0 makes it 0, 2 doubles it.
            /// </summary>
            static void Prefix(Character __instance, ref float ___m_swimSpeed, ref float __state)
            {
                if (__instance.IsPlayer())
                {
                    __state = ___m_swimSpeed;
                    ___m_swimSpeed *= swimSpeedMultiplier.Value;
                }
            }
            /// <summary>
            /// Restores swim speed so repeated calls do not multiply the stored field again.
            /// </summary>
            static void Postfix(Character __instance, ref float ___m_swimSpeed, float __state)
            {
                if (__instance.IsPlayer())
                {
                    ___m_swimSpeed = __state;
                }
            }
        }

        [HarmonyPatch(typeof(Character), "ApplySlide")]
        static class ApplySlide_Patch
        {
            /// <summary>
            /// Like the fall-damage transpiler, this bakes the config value into the IL once at
            /// patch time and applies to any Character running ApplySlide.
            /// </summary>
            [HarmonyTranspiler]
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction ci in instructions)
                {
                    // Every ldc.r4 10 becomes 10 × multiplier: 1 keeps 10, 0 gives 0, 2.5 gives
                    // 25.
                    if (ci.opcode == OpCodes.Ldc_R4 && ci.OperandIs(10.0f))
                    {
                        ci.operand = 10.0f * wallRideStaminaDrainMultiplier.Value;
                    }
                    yield return ci;
                }
            }
        }
    }
}
