namespace Zendarel.Collections.HashLibrary
{
    /// <summary>
    /// The hash functions HashFactory makes.
    /// </summary>
    enum HashType
    {
        APHash,
        BKDRHash,
        DEKHash,
        DJBHash,
        JSHash,
        MD5,
        MySql,
        RSHash,
        SDBMHash
    }
}
