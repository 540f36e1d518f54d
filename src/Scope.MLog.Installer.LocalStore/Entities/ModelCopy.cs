namespace Scope.MLog.Installer.LocalStore.Entities
{
    internal static class ModelCopy
    {
        /// <summary>
        /// Copies every settable public property of TModel from source to target. It is a shallow
        /// copy, so lists and nested objects are shared.
        /// </summary>
        public static void CopyTo<TModel>(this TModel source, TModel target)
        {
            foreach (var p in typeof(TModel).GetProperties())
            {
                if (p.CanWrite)
                {
                    p.SetValue(target, p.GetValue(source, null), null);
                }
            }
        }
    }
}
