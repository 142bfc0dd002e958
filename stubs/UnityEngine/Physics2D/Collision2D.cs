// Stand-in for UnityEngine.Collision2D and ContactPoint2D: what OnCollisionEnter2D/Stay2D/Exit2D receive.
// As in Unity, "collider"/"rigidbody" are the incoming (other) side and "otherCollider"/"otherRigidbody" the
// receiver's own; the contact normal points from the other side toward the receiver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float separation { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
    }

    public class Collision2D
    {
        internal ContactPoint2D[] m_contacts = Array.Empty<ContactPoint2D>();

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }

        /// <summary>The incoming object: its Rigidbody2D's object if it has one, else its collider's.</summary>
        public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider ? collider.gameObject : null;

        public ContactPoint2D[] contacts => (ContactPoint2D[])m_contacts.Clone();
    }
}
