using System;
using System.IO;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    ///     Gives the tests that read or write the settings and frame files a data folder of their own,
    ///     removed when the tests end.
    /// </summary>
    public sealed class CoreDataFixture : IDisposable
    {
        public CoreDataFixture()
        {
            PathHelper.SetProductName("Tormetro.CoreTests." + Guid.NewGuid().ToString("N"));
            YCTSettings.KillInstance();
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(PathHelper.AppDataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("CoreData")]
    public sealed class CoreDataCollection : ICollectionFixture<CoreDataFixture>
    {
    }
}
