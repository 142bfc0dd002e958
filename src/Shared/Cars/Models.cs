using System.Collections.Generic;

namespace Shared.Cars
{
    /// <summary>
    /// All car models, keyed by id, as loaded from the static game data.
    /// </summary>
    public static class Models
    {
        private static readonly Dictionary<string, Model> s_models = new Dictionary<string, Model>();

        public static void Load(IEnumerable<Model> models)
        {
            s_models.Clear();
            foreach (var model in models)
            {
                s_models.Add(model._id, model);
            }
        }

        public static IEnumerable<Model> GetAll()
        {
            return s_models.Values;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that is not a model.
        /// </summary>
        public static Model Get(string id)
        {
            return s_models[id];
        }
    }
}
