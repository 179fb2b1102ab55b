namespace Zendarel.Exceptions
{
    ///<summary>
    ///ZendarelSpaceManager异常
    ///</summary>
    [System.SerializableAttribute]
    public class ZendarelSpaceManagerException : ZendarelException
    {
        ///<summary>
        ///初始化类的实例
        ///</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ZendarelSpaceManagerException()
        {
        }
    }
}
