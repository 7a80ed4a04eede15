using GrxCAD.Interop;

namespace Welnolia.Tormetro
{
    internal class MenuControllerBase
    {

        /// <summary>
        /// 创建id
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="isCommand">是否为命令</param>
        /// <returns>id</returns>
        protected virtual string CreateId(string name, bool isCommand) => $"YCT_{(isCommand ? "Command" : "Other")}_{name}";
    }
}
