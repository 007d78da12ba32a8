/*
 * Each public method sets a character's fields for one situation, calls one game method and
 * returns what that call produced: a drop in stamina or health, a speed, a velocity or a hit.
 * Drains go through Spent, which calls the method with a step of 1, so a per second rate reads as
 * the spend. The three items are shared by every call, so a change made to their data or attack
 * objects carries into later calls.
 */
using System;

/// <summary>
/// The game's actions that the start plays, each returning the figures it reads. Every action
/// leaves the character as it found it but for stamina and health, whose change is the figure.
/// </summary>
public static class Play
{
    public static readonly ItemDrop.ItemData Sword = Item(ItemDrop.ItemData.ItemType.OneHandedWeapon, 30f);
    public static readonly ItemDrop.ItemData Axe = Item(ItemDrop.ItemData.ItemType.OneHandedWeapon, 20f);
    public static readonly ItemDrop.ItemData Torch = Item(ItemDrop.ItemData.ItemType.Torch, 15f);

    static ItemDrop.ItemData Item(ItemDrop.ItemData.ItemType type, float damage)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_itemType = type;
        item.m_shared.m_damage = damage;
        return item;
    }

    /// <summary>
    /// How much a figure drops while the action runs.
    /// </summary>
    static float Drop(Func<float> figure, Action action)
    {
        // Before minus after, so a fall in the figure comes out positive.
        float before = figure();
        action();
        return before - figure();
    }

    static float Spent(Character c, Action<float> action)
    {
        // Run at the default 10 per second: 100 before, 90 after, a spend of 10.
        return Drop(() => c.m_stamina, () => action(1f));
    }

    public static float DrawBow(Player p)
    {
        // PlayerAttackInput drains only while a drawn attack is set: 5 per second over the step of
        // 1 gives 5. Clearing it afterwards keeps later calls from draining.
        p.m_drawnAttack = new Attack { m_drawStaminaDrain = 5f };
        float spent = Spent(p, p.PlayerAttackInput);
        p.m_drawnAttack = null;
        return spent;
    }

    public static (float damage, float force, float stagger, float stamina) Attack(Humanoid h, ItemDrop.ItemData right, ItemDrop.ItemData left)
    {
        h.m_rightItem = right;
        h.m_leftItem = left;
        (float damage, float force, float stagger) hit = default;
        // Spent's action returns nothing, so the lambda stores the hit in the local and ignores
        // its step. The sword with default attack values gives (30, 20, 1) and spends 20.
        float stamina = Spent(h, dt => hit = h.StartAttack());
        // With the attack cleared, InAttack is false for whatever runs next.
        h.m_currentAttack = null;
        h.m_rightItem = h.m_leftItem = null;
        return (hit.damage, hit.force, hit.stagger, stamina);
    }

    public static float MoveFactor(Humanoid h, bool attacking)
    {
        h.m_currentAttack = attacking ? new Attack() : null;
        float factor = h.GetAttackSpeedFactorMovement();
        h.m_currentAttack = null;
        return factor;
    }

    public static (float stamina, bool parried) Block(Humanoid h, float raisedFor)
    {
        h.m_blockTimer = raisedFor;
        bool parried = false;
        // m_blockTimer keeps the given value after the call.
        float stamina = Spent(h, dt => parried = h.BlockAttack());
        return (stamina, parried);
    }

    public static float Jump(Character c)
    {
        c.Jump();
        return c.m_velocity;
    }

    public static float Fall(Character c, float metres)
    {
        c.m_fallDistance = metres;
        return Drop(() => c.m_health, () => c.UpdateGroundContact(0.02f));
    }

    public static float Run(Player p)
    {
        return Spent(p, p.CheckRun);
    }

    public static float Crouch(Player p)
    {
        return Spent(p, p.OnSneaking);
    }

    public static float Encumbered(Player p)
    {
        p.m_encumbered = true;
        float spent = Spent(p, p.UpdateStats);
        p.m_encumbered = false;
        return spent;
    }

    public static float Swim(Player p)
    {
        return Spent(p, p.OnSwiming);
    }

    public static float Walk(Character c, bool running = false, bool crouching = false, bool encumbered = false)
    {
        c.m_running = running;
        c.m_crouching = crouching;
        c.m_encumbered = encumbered;
        c.UpdateWalking(0.02f);
        c.m_running = c.m_crouching = c.m_encumbered = false;
        return c.m_speed;
    }

    public static float SwimSpeed(Character c)
    {
        c.UpdateSwiming(0.02f);
        return c.m_speed;
    }

    public static float Slide(Character c)
    {
        return Spent(c, c.ApplySlide);
    }
}
