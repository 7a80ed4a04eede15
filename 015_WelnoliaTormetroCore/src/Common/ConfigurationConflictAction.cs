/*
 * Choices a conflict callback returns when an imported configuration's name matches an existing
 * one, which the callback receives.
 */
namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     导入配置与已有配置同名时的处理
    /// </summary>
    internal enum ConfigurationConflictAction
    {
        Cancel,
        Skip,
        Overwrite
    }

    internal delegate ConfigurationConflictAction ResolveConfigurationConflict(string existingName);
}
