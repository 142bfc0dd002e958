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
        public float normalImpulse { get; internal set; }
        public float tangentImpulse { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public bool enabled => true;
    }

    public class Collision2D
    {
        internal ContactPoint2D[] m_contacts = Array.Empty<ContactPoint2D>();

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public bool enabled => true;

        /// <summary>The incoming object: its Rigidbody2D's object if it has one, else its collider's.</summary>
        public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider ? collider.gameObject : null;
        public Transform transform => gameObject ? gameObject.transform : null;

        public ContactPoint2D[] contacts => (ContactPoint2D[])m_contacts.Clone();
        public int contactCount => m_contacts.Length;
        public ContactPoint2D GetContact(int index) => m_contacts[index];

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, m_contacts.Length);
            Array.Copy(m_contacts, contacts, n);
            return n;
        }

        public int GetContacts(List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_contacts);
            return m_contacts.Length;
        }
    }
}
