/*
 * Holds one shared instance of each implementation class, typed only by its interface, so code in
 * this assembly can reach them without naming the concrete classes.
 */
namespace Startup {
    internal static class DependenciesImplementation {
        /// <summary>
        /// These initializers run once, when the class is first used, and readonly stops the fields
        /// being pointed at other objects afterwards.
        /// </summary>
        internal static readonly global::WelsaRen.Dependencies.IED25519 Ed25519 = new global::WelsaRen.DependenciesImplementation.Ed25519Implementation();
        internal static readonly global::WelsaRen.Dependencies.IMD5 Md5 = new global::WelsaRen.DependenciesImplementation.Md5Implementation();
        internal static readonly global::WelsaRen.Dependencies.IAES Aes = new global::WelsaRen.DependenciesImplementation.AesImplementation();
        internal static readonly global::WelsaRen.Dependencies.IZip Zip = new global::WelsaRen.DependenciesImplementation.ZipImplementation();
        /// <summary>
        /// A plain static int shared by all threads, so concurrent updates need Interlocked to
        /// avoid losing counts.
        /// </summary>
        internal static int InitCounter;
    }
}
