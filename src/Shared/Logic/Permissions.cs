using System.Collections.Generic;

namespace Shared.Logic
{
    /// <summary>
    /// What the player has allowed or refused, as the server keeps it.
    /// </summary>
    public class Permissions
    {
        private readonly Dictionary<Permission, bool> m_answers;

        public Permissions(IDictionary<Permission, bool> answers)
        {
            m_answers = answers == null ? new Dictionary<Permission, bool>() : new Dictionary<Permission, bool>(answers);
        }

        /// <summary>
        /// Null while the player has not been asked.
        /// </summary>
        public bool? Get(Permission permission)
        {
            return m_answers.TryGetValue(permission, out bool allowed) ? allowed : (bool?)null;
        }
    }
}
