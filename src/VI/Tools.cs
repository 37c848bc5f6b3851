using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace VI.Tools
{
    /// <summary>
    /// 有界的阻塞队列：队列满时入队等待，出队等到有元素为止
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly int _capacity;
        private readonly string _name;
        private readonly bool _isLog;
        private BlockingCollection<T> _queue;

        /// <param name="capacity">容量</param>
        /// <param name="name">队列名称，用于日志</param>
        /// <param name="isLog">是否通过OutLogEvent输出出入队日志</param>
        public BlockingQueue(int capacity, string name, bool isLog)
        {
            _capacity = capacity;
            _name = name;
            _isLog = isLog;
        }

        public event Action<string> OutLogEvent;

        /// <summary>
        /// 打开队列，之后才能出入队
        /// </summary>
        public void Open()
        {
            _queue = new BlockingCollection<T>(_capacity);
        }

        public void Enqueue(T item)
        {
            _queue.Add(item);
            Log("入队");
        }

        public T Dequeue()
        {
            T item = _queue.Take();
            Log("出队");
            return item;
        }

        /// <summary>
        /// 不等待地出队，队列为空时返回false
        /// </summary>
        public bool TryDequeue(out T item)
        {
            bool taken = _queue.TryTake(out item);
            if (taken)
            {
                Log("出队");
            }
            return taken;
        }

        private void Log(string action)
        {
            if (_isLog)
            {
                OutLogEvent?.Invoke(string.Format("[{0}]{1}，剩余{2}", _name, action, _queue.Count));
            }
        }
    }

    /// <summary>
    /// 属性表中路径的“...”编辑器：选择文件夹并返回它
    /// </summary>
    public class PropertyGridFileSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = value as string })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }
}
