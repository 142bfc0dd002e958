// Stand-in for UnityEngine.Rigidbody2D, RigidbodyType2D and ForceMode2D: a plain body whose velocity, spin,
// forces and drag are integrated into its Transform once per fixed step by StandIn.PhysicsWorld2D.
using StandIn;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public sealed class Rigidbody2D : Component
    {
        private Vector2 m_velocity;
        private float m_angularVelocity;            // degrees per second
        private float m_mass = 1f;
        private float m_inertia;                    // 0: worked out from the attached colliders
        private Vector2 m_force;
        private float m_torque;

        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool freezeRotation;

        public Rigidbody2D() { PhysicsWorld2D.Register(this); }

        internal bool Live => !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy && simulated;
        internal bool IsDynamic => bodyType == RigidbodyType2D.Dynamic;
        internal float InverseMass => IsDynamic ? 1f / m_mass : 0f;

        public Vector2 velocity
        {
            get => bodyType == RigidbodyType2D.Static ? Vector2.zero : m_velocity;
            set { if (bodyType != RigidbodyType2D.Static) m_velocity = value; }
        }

        public float angularVelocity
        {
            get => bodyType == RigidbodyType2D.Static ? 0f : m_angularVelocity;
            set { if (bodyType != RigidbodyType2D.Static) m_angularVelocity = value; }
        }

        public float mass
        {
            get => m_mass;
            set => m_mass = Mathf.Max(value, 0.0001f);
        }

        /// <summary>Rotational inertia; unless set, that of a uniform box spanning the attached colliders.</summary>
        public float inertia
        {
            get => m_inertia > 0f ? m_inertia : PhysicsWorld2D.InertiaOf(this);
            set => m_inertia = value;
        }

        public Vector2 position
        {
            get => transform.position;
            // Setting position here moves the Transform at once, keeping its z; in Unity it moves
            // the body, and the Transform follows only after the next physics step.
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        /// <summary>
        /// The centre of mass in this stub is always the body's transform position, while Unity
        /// works it out from the attached colliders, so AddForceAtPosition's torque arm is measured
        /// from the transform here.
        /// </summary>
        public Vector2 worldCenterOfMass => position;

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (!IsDynamic) return;
            if (mode == ForceMode2D.Impulse) m_velocity += force / m_mass;
            else m_force += force;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            if (!IsDynamic) return;
            AddForce(force, mode);
            Vector2 arm = position - worldCenterOfMass;
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        /// <summary>Torque about z (counter-clockwise positive), in mass·units²/s² (radians).</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!IsDynamic || freezeRotation) return;
            if (mode == ForceMode2D.Impulse) m_angularVelocity += torque / inertia * Mathf.Rad2Deg;
            else m_torque += torque;
        }

        /// <summary>One fixed step: forces and gravity, then drag as Box2D applies it (v *= 1/(1+dt·drag)), then the move.</summary>
        internal void Integrate(float dt)
        {
            Vector2 force = m_force;
            float torque = m_torque;
            m_force = Vector2.zero;
            m_torque = 0f;
            if (bodyType == RigidbodyType2D.Static) return;
            if (IsDynamic)
            {
                m_velocity += (Physics2D.gravity * gravityScale + force / m_mass) * dt;
                if (torque != 0f) m_angularVelocity += torque / inertia * Mathf.Rad2Deg * dt;
                m_velocity *= 1f / (1f + dt * drag);
                m_angularVelocity *= 1f / (1f + dt * angularDrag);
            }
            if (freezeRotation) m_angularVelocity = 0f;

            var t = transform;
            Vector3 p = t.position;
            var next = new Vector2(p.x + m_velocity.x * dt, p.y + m_velocity.y * dt);
            if (next.x != p.x || next.y != p.y) t.position = new Vector3(next.x, next.y, p.z);
            if (m_angularVelocity != 0f) t.rotation = Quaternion.AngleAxis(m_angularVelocity * dt, Vector3.forward) * t.rotation;
        }

        /// <summary>Moves the body (and its colliders) by delta, as a contact pushes it out.</summary>
        internal void Shift(Vector2 delta)
        {
            var t = transform;
            Vector3 p = t.position;
            t.position = new Vector3(p.x + delta.x, p.y + delta.y, p.z);
        }
    }
}
