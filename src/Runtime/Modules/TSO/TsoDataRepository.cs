/*
 * Keeps one login record in memory and in an encrypted file under the application's data folder,
 * and reports login changes through a reactive flag. Reads and writes turn the record into UTF-8
 * JSON, pass it through a cryptor, and touch the file on the thread pool. The cryptor is built
 * once, on first use, from a key made of a fixed prefix and the device identifier, so the file is
 * read back with that device's key. The in-memory copy is served first, and
 * ResetCurrentTsoDataCache makes the next GetAsync reread the file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.Repositories.Dto;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Components.Converters;

namespace CyriMex.Runtime.Modules.TSO
{
    internal sealed class TsoDataRepository : ITsoDataService, CyriMex.Runtime.Components.ITsoLoginService, IDisposable
    {
        /// <summary>
        /// Put in front of the device identifier to form the key seed in GetCryptorAsync.
        /// </summary>
        private static readonly string s_keySeedPrefix;
        /// <summary>
        /// Folder for the saved file, under Application.dataPath; SetAsync creates it if it is
        /// missing.
        /// </summary>
        private static readonly string s_settingsDirectory;
        /// <summary>
        /// Full path of the encrypted record; every file operation in the class uses it.
        /// </summary>
        private static readonly string s_tsoDataFilePath;

        #region State

        /// <summary>
        /// Null until GetCryptorAsync first runs, then reused for every read and write.
        /// </summary>
        private TsoDataCryptor m_cryptor;

        /// <summary>
        /// In-memory copy of the record; null means nothing is loaded yet, which sends GetAsync to
        /// the file.
        /// </summary>
        private TsoData? m_tsoData;

        /// <summary>
        /// Backs OnChangedLoggedInStatus: it is set from IsAuthenticated on load and save, and to
        /// false on delete.
        /// </summary>
        private readonly ReactiveProperty<bool> m_isAccessTokenValid = new ReactiveProperty<bool>();
        
        #endregion

        /// <summary>
        /// Fills the seed prefix and both paths once, before any member of the class is used.
        /// </summary>
        static TsoDataRepository()
        {
            s_keySeedPrefix = new string(new[]
            {
                (char)(1250574071u ^ 1250574015u),
                (char)(1375453970u ^ 1375453984u),
                (char)(184087432u ^ 184087546u),
                (char)(422459317u ^ 422459378u),
                (char)(1248017798u ^ 1248017918u),
                (char)(895460415u ^ 895460360u)
            });
            s_settingsDirectory = Path.Combine(
                Application.dataPath,
                new string(new[]
                {
                    (char)(2028343824u ^ 2028343870u),
                    (char)(1843981857u ^ 1843981839u)
                }),
                new string(new[]
                {
                    (char)(1795561065u ^ 1795561020u),
                    (char)(604420491u ^ 604420600u),
                    (char)(798086963u ^ 798086998u),
                    (char)(1526790342u ^ 1526790324u),
                    (char)(1915441986u ^ 1915441937u),
                    (char)(53480261u ^ 53480228u),
                    (char)(2088226821u ^ 2088226931u),
                    (char)(128921460u ^ 128921361u),
                    (char)(389203292u ^ 389203226u),
                    (char)(258289070u ^ 258289095u),
                    (char)(1545891014u ^ 1545890986u),
                    (char)(1046774901u ^ 1046774800u),
                    (char)(2006950771u ^ 2006950656u)
                })
            );
            s_tsoDataFilePath = Path.Combine(
                s_settingsDirectory,
                new string(new[]
                {
                    (char)(2012853132u ^ 2012853240u),
                    (char)(2079334430u ^ 2079334509u),
                    (char)(886401706u ^ 886401733u)
                })
            );
        }

        public bool HasLoggedIn
        {
            get
            {
                TsoData? tsoData = m_tsoData;
                // Checks only that an access token is present, not IsAuthenticated, so it can
                // disagree with OnChangedLoggedInStatus.
                return tsoData.HasValue && tsoData.GetValueOrDefault().AccessToken != null;
            }
        }

        public IReadOnlyReactiveProperty<bool> OnChangedLoggedInStatus => m_isAccessTokenValid;

        public async UniTask<TsoData> GetAsync(
            CancellationToken cancellationToken = default
        )
        {
            if (m_tsoData.HasValue)
            {
                return m_tsoData.Value;
            }

            // With no file there is no saved login, so the default record is returned without
            // caching it or changing the flag.
            if (!File.Exists(s_tsoDataFilePath))
            {
                return default;
            }

            TsoDataCryptor cryptor = await GetCryptorAsync(cancellationToken);
            TsoData result = await UniTask.RunOnThreadPool(
                () =>
                {
                    var rawData = File.ReadAllBytes(s_tsoDataFilePath);
                    var decryptedData = cryptor.Decrypt(rawData);
                    var tsoDataDto = JsonUtility.FromJson<TsoDataDto>(Encoding.UTF8.GetString(decryptedData));
                    // The cache is set inside the pool work, so a later GetAsync returns it
                    // without reading the file again.
                    m_tsoData = TsoDataConverter.ToModel(tsoDataDto);
                    return m_tsoData.Value;
                },
                configureAwait: true,
                cancellationToken: cancellationToken
            );
            // Because configureAwait is true, execution returns to the calling context before the
            // flag is set, so subscribers are notified there.
            m_isAccessTokenValid.Value = result.IsAuthenticated;
            return result;
        }

        public async UniTask SetAsync(
            TsoData tsoData,
            CancellationToken cancellationToken = default
        )
        {
            // The cache and the flag take the full record, token included, even when it is not
            // saved, so the session stays logged in until the cache is dropped.
            m_tsoData = tsoData;
            m_isAccessTokenValid.Value = tsoData.IsAuthenticated;

            if (!tsoData.IsSaveToken)
            {
                // Only the environment reaches disk; the other fields are cleared, so the file
                // holds no token.
                tsoData = new TsoData(tsoData.TsoEnvironment, null, null, false);
            }

            TsoDataCryptor cryptor = await GetCryptorAsync(cancellationToken);
            await UniTask.RunOnThreadPool(
                () =>
                {
                    string json = JsonUtility.ToJson(TsoDataDto.FromModel(tsoData));
                    byte[] plainData = Encoding.UTF8.GetBytes(json);
                    byte[] encryptedData = cryptor.Encrypt(plainData);
                    string directory = Path.GetDirectoryName(s_tsoDataFilePath);
                    // Creates the folder on the first save; WriteAllBytes replaces any earlier
                    // file.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    File.WriteAllBytes(s_tsoDataFilePath, encryptedData);
                },
                configureAwait: true,
                cancellationToken: cancellationToken
            );
        }

        /// <summary>
        /// Drops the cached data, so the next read comes from the saved file.
        /// </summary>
        public void ResetCurrentTsoDataCache()
        {
            m_tsoData = null;
        }

        /// <summary>
        /// Deletes the saved file and the cached data, which signs the user out.
        /// </summary>
        public async UniTask DeleteAsync(CancellationToken cancellationToken = default)
        {
            await UniTask.RunOnThreadPool(
                () =>
                {
                    if (File.Exists(s_tsoDataFilePath))
                    {
                        File.Delete(s_tsoDataFilePath);
                    }
                },
                configureAwait: true,
                cancellationToken: cancellationToken
            );
            // The cache is cleared only after the file is gone, so a GetAsync in between can still
            // return the old record.
            m_tsoData = null;
            m_isAccessTokenValid.Value = false;
        }

        public TsoEnvironment GetCurrentTsoEnvironment()
        {
            // With no loaded data, this returns the enum's default value.
            return m_tsoData?.TsoEnvironment ?? default;
        }

        private async UniTask<TsoDataCryptor> GetCryptorAsync(
            CancellationToken cancellationToken
        )
        {
            if (m_cryptor != null)
            {
                return m_cryptor;
            }

            // SystemInfo is a Unity API and is read on the main thread, so the method switches
            // there before reading the device identifier.
            await UniTask.SwitchToMainThread();

            string keySeed = s_keySeedPrefix + SystemInfo.deviceUniqueIdentifier;
            byte[] keySeedBytes = await UniTask.RunOnThreadPool(
                () => Encoding.UTF8.GetBytes(keySeed),
                configureAwait: true,
                cancellationToken: cancellationToken
            );
            // The key is the first 32 bytes of the UTF-8 seed: longer seeds are cut, and a seed
            // under 32 bytes makes Array.Copy throw.
            byte[] key = new byte[32];
            Array.Copy(keySeedBytes, key, key.Length);
            m_cryptor = new TsoDataCryptor(key);
            return m_cryptor;
        }

        public void Dispose()
        {
            // Completes the reactive flag for its subscribers; the cryptor and the cache are left
            // as they are.
            m_isAccessTokenValid?.Dispose();
        }
    }
}
