/*
 * Carries the outcome of background work to the UI: a device name, command code, success flag,
 * progress value and an optional payload. Each constructor fills one combination of these fields.
 * The rest keep their defaults of null, 0 or false, so the receiver must know which combination a
 * given command uses.
 */
using System;

namespace CALVATO.lib.worker {
    // 用于后端更新UI
    internal class BackObj {
        public string deviceName;
        public int command;
        public bool result;
        public int progress;
        public Object others;

        // 默认的构造函数
        public BackObj(){
        }

        // 加载进度条
        public BackObj(int progress , Object others) { 
            this.others = others;
            this.progress = progress;
        }

        // 操作结果
        public BackObj(int command , bool result , Object others) {
            this.command = command;
            this.result = result;
            this.others = others;
        }

        // 操作结果，无附带数据
        public BackObj(int command , bool result) {
            this.command = command;
            this.result = result;
        }

        // 批量进度条
        public BackObj(int command , int progress) { 
            this.command = command;
            this.progress = progress;
        }

        public BackObj(string deviceName , int command , bool result) {
            this.deviceName = deviceName;
            this.command = command;
            this.result = result;
        }

        /// <summary>
        /// Pairs a device and command with a progress value; result stays false.
        /// </summary>
        public BackObj(string deviceName, int command, int progress) { 
            this.deviceName = deviceName;
            this.command = command;
            this.progress = progress;
        }
    }
}
