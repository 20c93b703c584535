/*
 * Checks that sign-in data saved through the ITsoDataService resolved from ServiceLocator can be
 * read back by a fresh TsoDataRepository. The data must be stored as a single project file that
 * does not contain the access token in plain text, and saving with IsSaveToken false must leave no
 * usable sign-in. The TsoDataCryptor checks reject null and too-short input.
 */
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO;
using CyriMex.Runtime.Modules.TSO.Services;
using Xunit;

namespace CyriMex.Tests
{
    public class TokenStoreTests
    {
        /// <summary>
        /// Lists files recursively, skipping reparse points and paths under /Library/.
        /// </summary>
        static string[] SavedFiles() => Directory.GetFiles(EditorFixture.ProjectPath, "*",
            new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint })
            .Where(f => !f.Contains("/Library/")).ToArray();

        [Fact]
        public void SignInSavedThroughTheRegisteredStoreIsReadBackEncrypted()
        {
            // ProjectPath is read only for its side effect, before the service is resolved.
            _ = EditorFixture.ProjectPath;
            var registered = ServiceLocator.Resolve<ITsoDataService>();

            EditorFixture.Run(() => registered.SetAsync(new TsoData(TsoEnvironment.Prod, "access-token-1", "refresh-token-1", true)));
            // A new repository instance makes the values come from storage.
            var read = EditorFixture.Run(() => new TsoDataRepository().GetAsync());

            Assert.Equal("access-token-1", read.AccessToken);
            Assert.Equal("refresh-token-1", read.RefreshToken);
            Assert.True(read.IsSaveToken);
            var saved = Assert.Single(SavedFiles());
            Assert.DoesNotContain("access-token-1", File.ReadAllText(saved));

            EditorFixture.Run(() => registered.SetAsync(new TsoData(TsoEnvironment.Prod, "access-token-2", "refresh-token-2", false)));
            var notKept = EditorFixture.Run(() => new TsoDataRepository().GetAsync());

            // After a save with IsSaveToken false, the next read is neither authenticated nor
            // holding a refresh token.
            Assert.False(notKept.IsAuthenticated);
            Assert.False(notKept.IsRefreshTokenAvailable);
        }

        [Fact]
        public void CryptorRejectsNullAndTooShortInput()
        {
            var cryptor = new TsoDataCryptor(new byte[32]);

            Assert.Throws<ArgumentNullException>(() => cryptor.Encrypt(null));
            Assert.Throws<ArgumentNullException>(() => cryptor.Decrypt(null));
            // Eight bytes is too short to decrypt, and ThrowsAny also accepts subclasses of
            // ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => cryptor.Decrypt(new byte[8]));
        }
    }
}
