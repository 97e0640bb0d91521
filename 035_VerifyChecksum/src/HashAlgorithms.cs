/*
 * Hashes a file on a background task with a chosen algorithm, turns the digest into a lowercase
 * hex string and reports the outcome through events instead of a return value the caller waits
 * for. The algorithm type is read from the app preferences when the object is built; start maps it
 * to a fresh HashAlgorithm and passes the shared cancellation token, and cancel signals that
 * token. Result is set before any event fires, and all three events are raised on the Task.Run
 * worker thread, not the caller's thread. The nested Crc32 class adds a table-driven CRC-32 that
 * plugs into the same HashAlgorithm path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;

namespace VerifyChecksum
{
    /// <summary>
    /// Class that provides checksum calculations and informs about their status
    /// </summary>
    public class HashAlgorithms
    {
        /// <summary>
        /// Fired when calculations have completed successfully
        /// </summary>
        public event Action<HashAlgorithms> CalculationCompleted;

        /// <summary>
        /// Fired when error has occured during calculations
        /// </summary>
        public event Action<HashAlgorithms> CalculationFailed;

        /// <summary>
        /// Fired when calculations has been canceled
        /// </summary>
        public event Action CalculationCanceled;

        /// <summary>
        /// Type of checksum to calculate
        /// </summary>
        public ChecksumType Checksum { get; private set; }

        /// <summary>
        /// Property responsible for checksum, contains checksum value or null if calculations aren't completed successfully
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Path of the file to calculate checksum
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// One token source per instance: start hands out its token and cancel signals it, so both
        /// must be called on the same object.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        public HashAlgorithms()
        {
            // The type is fixed here; a later change to the preference does not affect an existing
            // instance, since the setter is private.
            Checksum = App.Prefs.Checksum;
        }

        public HashAlgorithms(string filePath) : this()
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Method that returns HashAlgorithm associated with ChecksumType
        /// </summary>
        /// <param name="type">type of checksum</param>
        /// <returns>HashAlgorithm which must be used to calculate checksum</returns>
        public static HashAlgorithm setHashAlgorithm(ChecksumType type)
        {
            // Each call returns a new instance; calculateHashAsync disposes it. Any value without
            // a case falls back to MD5.
            switch (type)
            {
                case ChecksumType.MD5:
                    return MD5.Create();
                case ChecksumType.SHA1:
                    return SHA1.Create();
                case ChecksumType.SHA256:
                    return SHA256.Create();
                case ChecksumType.SHA512:
                    return SHA512.Create();
                case ChecksumType.CRC32:
                    return new Crc32();
                default:
                    return MD5.Create();
            }
        }

        /// <summary>
        /// Method that starts checksum calculation
        /// </summary>
        public void start()
        {
            // The task is not awaited, so callers learn the outcome only through the three events.
            calculateHashAsync(FilePath, setHashAlgorithm(Checksum) , cts.Token);
        }

        /// <summary>
        /// Method that cancels checksum calculation
        /// </summary>
        public void cancel()
        {
            cts?.Cancel();
        }

        public async Task<string> calculateHashAsync(string path, HashAlgorithm algorithm, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                try
                {
                // The algorithm passed in is disposed here, so each call needs a fresh instance,
                // as start provides.
                using (var hashAlgorithm = algorithm)
                    using (var stream = File.OpenRead(path))
                    {
                        string result = string.Empty;
                        // Each digest byte becomes two hex digits, e.g. 0x0A gives "0a", so
                        // SHA256's 32 bytes yield 64 characters and CRC32's 4 bytes yield 8. The
                        // token is checked once per byte during this loop.
                        foreach (var b in hashAlgorithm.ComputeHash(stream))
                        {
                                cancellationToken.ThrowIfCancellationRequested();
                                result += b.ToString("x2").ToLower();
                        }
                        // Assigned before the event so handlers can read Result.
                        Result = result;
                        CalculationCompleted?.Invoke(this);
                        return result;
                    }
                }
                            catch (OperationCanceledException ex)
                            {
                                // Cancellation clears Result and raises CalculationCanceled, which
                                // carries no instance.
                                Result = null;
                                CalculationCanceled?.Invoke();
                                Logging.PTLog("Task was canceled: {0}", ex.Message);
                                return Result;
                            }
                            catch (Exception ex)
                            {
                                // Any other error, such as a missing or locked file, clears
                                // Result, raises CalculationFailed and logs the message.
                                Result = null;
                                CalculationFailed?.Invoke(this);
                                Logging.PTLog("Failed to calculate Hash: {0}", ex.Message);
                                return Result;
                            }
            });
            // Holds the hex string on success and null on cancel or failure.
            return Result;
        }

        /// <summary>
        /// CRC32 implementation of HashAlgorithm
        /// </summary>
        internal class Crc32 : HashAlgorithm
        {
            /// <summary>
            /// Reflected form of the standard CRC-32 polynomial, matching the right-shifting table
            /// build below.
            /// </summary>
            private const UInt32 DefaultPolynomial = 0xedb88320u;
            private const UInt32 DefaultSeed = 0xffffffffu;

            /// <summary>
            /// Built lazily and shared by all instances that use the default polynomial.
            /// </summary>
            private static UInt32[] DefaultTable;

            private readonly UInt32 seed;
            private readonly UInt32[] table;
            private UInt32 hash;

            public Crc32() : this(DefaultPolynomial, DefaultSeed)
            {
            }

            public Crc32(UInt32 polynomial, UInt32 seed)
            {
                if (!BitConverter.IsLittleEndian)
                {
                    throw new PlatformNotSupportedException("Not supported on Big Endian processors");
                }
                table = InitializeTable(polynomial);
                // The seed is kept so Initialize can reset the running hash between computations.
                this.seed = hash = seed;
            }

            public override void Initialize()
            {
                hash = seed;
            }

            protected override void HashCore(byte[] array, int ibStart, int cbSize)
            {
                // Can run several times per stream; the running value carries over between blocks.
                hash = CalculateHash(table, hash, array, ibStart, cbSize);
            }

            protected override byte[] HashFinal()
            {
                // The final complement is part of CRC-32; the bytes are then ordered most
                // significant first, so the hex string reads like the 32-bit number.
                var hashBuffer = UInt32ToBigEndianBytes(~hash);
                HashValue = hashBuffer;
                return hashBuffer;
            }

            public override int HashSize { get { return 32; } }

            public static UInt32 Compute(byte[] buffer)
            {
                return Compute(DefaultSeed, buffer);
            }

            public static UInt32 Compute(UInt32 seed, byte[] buffer)
            {
                return Compute(DefaultPolynomial, seed, buffer);
            }

            public static UInt32 Compute(UInt32 polynomial, UInt32 seed, byte[] buffer)
            {
                // Static path for a byte array: same table and complement, no HashAlgorithm state.
                return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
            }

            private static UInt32[] InitializeTable(UInt32 polynomial)
            {
                // Only the default table is cached; any other polynomial builds a new table on
                // every call.
                if (polynomial == DefaultPolynomial && DefaultTable != null)
                    return DefaultTable;

                var createTable = new UInt32[256];
                for (var i = 0; i < 256; i++)
                {
                    var entry = (UInt32)i;
                    // Each entry is the byte pushed through eight one-bit steps, XORing the
                    // polynomial whenever the low bit was set; entry 0 stays 0.
                    for (var j = 0; j < 8; j++)
                        if ((entry & 1) == 1)
                            entry = (entry >> 1) ^ polynomial;
                        else
                            entry = entry >> 1;
                    createTable[i] = entry;
                }

                if (polynomial == DefaultPolynomial)
                    DefaultTable = createTable;

                return createTable;
            }

            private static UInt32 CalculateHash(UInt32[] table, UInt32 seed, IList<byte> buffer, int start, int size)
            {
                var hash = seed;
                // Since & binds tighter than ^, the index is the input byte XOR the low byte of
                // the hash. The table value is XORed into the hash shifted right by 8.
                for (var i = start; i < start + size; i++)
                    hash = (hash >> 8) ^ table[buffer[i] ^ hash & 0xff];
                return hash;
            }

            private static byte[] UInt32ToBigEndianBytes(UInt32 uint32)
            {
                // On little-endian hosts 0x12345678 becomes 78 56 34 12; the reverse gives 12 34
                // 56 78.
                var result = BitConverter.GetBytes(uint32);

                if (BitConverter.IsLittleEndian)
                    Array.Reverse(result);
                return result;
            }
        }
    }
}
