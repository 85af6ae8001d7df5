/*
 * Exposes one shared, read-only implementation each of IED25519, IMD5, IAES and IZip, all created
 * together in the static constructor.
 */
using WelsaRen.Dependencies;
using WelsaRen.DependenciesImplementation;

namespace Library.Eto
{
    internal static class DependenciesImplementation
    {
        internal static readonly IED25519 Ed25519;
        internal static readonly IMD5 Md5;
        internal static readonly IAES Aes;
        internal static readonly IZip Zip;

        /// <summary>
        /// Runs once, before any field is first read, so every reader gets these assigned
        /// instances.
        /// </summary>
        static DependenciesImplementation()
        {
            Ed25519 = new bsr();
            Md5 = new bss();
            Aes = new bst();
            Zip = new bts();
        }
    }
}
