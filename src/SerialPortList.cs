using System.Collections.Generic;

namespace GarvaRo
{
    // 串口信息
    internal class SerialPortInfo
    {
        // 串口名称
        public string Name { get; set; }

        // 是否选择
        public bool Selected { get; set; }
    }

    // 串口列表
    internal class SerialPortList : List<SerialPortInfo>
    {
    }
}
