// Stand-in for the game, which can't be had here: the classes and members that the plugin patches,
// each doing its work plainly, with no physics, so that the start can play an action and read its
// figures. Stamina and health are plain numbers; what an action spends is read as a difference.
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_stamina = 100f;
    public float m_health = 100f;
    public float m_velocity;
    public float m_speed;
    public float m_jumpForce = 10f;
    public float m_walkSpeed = 5f;
    public float m_runSpeed = 7f;
    public float m_crouchSpeed = 2f;
    public float m_swimSpeed = 2f;
    public bool m_running;
    public bool m_crouching;
    public bool m_encumbered;

    /// <summary>
    /// Metres fallen since the character last touched the ground.
    /// </summary>
    public float m_fallDistance;

    public virtual bool IsPlayer()
    {
        return false;
    }

    public void Jump()
    {
        m_velocity = m_jumpForce;
    }

    /// <summary>
    /// On landing, a fall of 16 m or more takes the whole 100 damage, a shorter one its share.
    /// </summary>
    public void UpdateGroundContact(float dt)
    {
        m_health -= System.Math.Min(1f, m_fallDistance / 16f) * 100f;
        m_fallDistance = 0f;
    }

    public void UpdateWalking(float dt)
    {
        m_speed = m_crouching || m_encumbered ? m_crouchSpeed : m_running ? m_runSpeed : m_walkSpeed;
    }

    public void UpdateSwiming(float dt)
    {
        m_speed = m_swimSpeed;
    }

    /// <summary>
    /// Sliding along a steep wall.
    /// </summary>
    public void ApplySlide(float dt)
    {
        m_stamina -= 10f * dt;
    }
}

public class Humanoid : Character
{
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop m_unarmedWeapon = new ItemDrop();
    public Attack m_currentAttack;
    public float m_blockStaminaDrain = 10f;

    /// <summary>
    /// Seconds since the block was raised.
    /// </summary>
    public float m_blockTimer;

    /// <summary>
    /// The right hand weapon, else a left hand weapon that is not a torch, else bare hands.
    /// </summary>
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon())
        {
            return m_rightItem;
        }
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch)
        {
            return m_leftItem;
        }
        return m_unarmedWeapon ? m_unarmedWeapon.m_itemData : null;
    }

    /// <summary>
    /// Returns the hit that the attack deals.
    /// </summary>
    public (float damage, float force, float stagger) StartAttack()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        m_currentAttack = weapon.m_shared.m_attack;
        m_currentAttack.m_character = this;
        m_stamina -= m_currentAttack.GetStaminaUsage();
        return (weapon.m_shared.m_damage * m_currentAttack.m_damageMultiplier,
            weapon.m_shared.m_attackForce * m_currentAttack.m_forceMultiplier,
            m_currentAttack.m_staggerMultiplier);
    }

    public bool InAttack()
    {
        return m_currentAttack != null;
    }

    /// <summary>
    /// The share of its speed that the humanoid keeps.
    /// </summary>
    public float GetAttackSpeedFactorMovement()
    {
        return InAttack() ? m_currentAttack.m_speedFactor : 1f;
    }

    /// <summary>
    /// Returns whether the block parried: it did when raised less than 0.25 s before the hit.
    /// </summary>
    public bool BlockAttack()
    {
        m_stamina -= m_blockStaminaDrain;
        return m_blockTimer < 0.25f;
    }
}

public class Player : Humanoid
{
    public float m_runStaminaDrain = 10f;
    public float m_sneakStaminaDrain = 5f;
    public float m_encumberedStaminaDrain = 10f;
    public float m_swimStaminaDrainMinSkill = 5f;
    public float m_swimStaminaDrainMaxSkill = 2f;

    /// <summary>
    /// From 0 to 1.
    /// </summary>
    public float m_swimSkill;

    /// <summary>
    /// The bow attack being drawn while the attack button is held, else null.
    /// </summary>
    public Attack m_drawnAttack;

    public override bool IsPlayer()
    {
        return true;
    }

    public void PlayerAttackInput(float dt)
    {
        if (m_drawnAttack != null)
        {
            m_stamina -= m_drawnAttack.m_drawStaminaDrain * dt;
        }
    }

    /// <summary>
    /// Called while running.
    /// </summary>
    public void CheckRun(float dt)
    {
        m_stamina -= m_runStaminaDrain * dt;
    }

    /// <summary>
    /// Called while crouching.
    /// </summary>
    public void OnSneaking(float dt)
    {
        m_stamina -= m_sneakStaminaDrain * dt;
    }

    public void UpdateStats(float dt)
    {
        if (m_encumbered)
        {
            m_stamina -= m_encumberedStaminaDrain * dt;
        }
    }

    /// <summary>
    /// Called while swimming.
    /// </summary>
    public void OnSwiming(float dt)
    {
        m_stamina -= (m_swimStaminaDrainMinSkill + (m_swimStaminaDrainMaxSkill - m_swimStaminaDrainMinSkill) * m_swimSkill) * dt;
    }
}

public class Attack
{
    /// <summary>
    /// The attacker.
    /// </summary>
    public Humanoid m_character;
    public float m_attackStamina = 20f;
    public float m_drawStaminaDrain;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_speedFactor = 0.5f;

    public float GetStaminaUsage()
    {
        return m_attackStamina;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public bool IsWeapon()
        {
            return m_shared.m_itemType != ItemType.Shield;
        }

        public enum ItemType
        {
            OneHandedWeapon,
            Bow,
            Shield,
            Torch
        }

        public class SharedData
        {
            public ItemType m_itemType;
            public float m_damage = 10f;
            public float m_attackForce = 20f;
            public Attack m_attack = new Attack();
        }
    }
}
