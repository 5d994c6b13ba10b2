// Stand-in for the host's process system (Nuro.Processes and the host's process classes), which can't be had
// here. A process runs its ProcessFunc as a coroutine; Process.Pump moves every started process on.
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace Nuro.Processes
{
    public class Process
    {
        public enum ProcessStatus { None, Running, Success, Failed }

        private static readonly List<Process> s_Running = new List<Process>();

        public event Action<ProcessStatus> onFinished;
        public string Name { get; }
        public ProcessStatus Status => m_Status;
        protected ProcessStatus m_Status = ProcessStatus.None;

        private IEnumerator m_Routine;

        public Process(string name) { Name = name; }

        public bool IsFinished() => m_Status == ProcessStatus.Success || m_Status == ProcessStatus.Failed;

        public void Start()
        {
            m_Status = ProcessStatus.Running;
            m_Routine = ProcessFunc();
            s_Running.Add(this);
        }

        protected virtual IEnumerator ProcessFunc() { yield break; }

        /// <summary>
        /// Moves every started process on until none can move without the user: no process moved and no
        /// request is in flight. A process that throws ends as Failed; one that ends without a status succeeded.
        /// </summary>
        public static void Pump()
        {
            while (true)
            {
                bool moved = false;
                foreach (Process process in s_Running.ToArray())
                    moved |= process.Step();
                if (!moved && !UnityWebRequest.IsAnyInFlight) return;
                if (!moved) Thread.Sleep(5);
            }
        }

        private bool Step()
        {
            if (m_Routine.Current is CustomYieldInstruction wait && wait.keepWaiting) return false;
            try
            {
                if (m_Routine.MoveNext()) return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Process {Name} failed: {e.Message}");
                m_Status = ProcessStatus.Failed;
            }
            s_Running.Remove(this);
            if (m_Status == ProcessStatus.Running) m_Status = ProcessStatus.Success;
            try
            {
                onFinished?.Invoke(m_Status);
            }
            catch (Exception e)
            {
                Debug.LogError($"onFinished of {Name} failed: {e}");
            }
            return true;
        }
    }

    /// <summary>Starts each added process once its dependencies have finished; fails when any of them failed.</summary>
    public class ContainerProcess : Process
    {
        private readonly List<(Process process, List<Process> dependencies)> m_Processes = new List<(Process, List<Process>)>();

        public ContainerProcess(string name) : base(name) { }

        public void Add(Process process, List<Process> dependencies = null) => m_Processes.Add((process, dependencies));

        protected override IEnumerator ProcessFunc()
        {
            foreach (var (process, dependencies) in m_Processes)
            {
                if (dependencies != null)
                    yield return new WaitUntil(() => dependencies.All(d => d.IsFinished()));
                process.Start();
            }
            yield return new WaitUntil(() => m_Processes.All(p => p.process.IsFinished()));
            if (m_Processes.Any(p => p.process.Status == ProcessStatus.Failed))
                m_Status = ProcessStatus.Failed;
        }
    }

    /// <summary>One HTTP request; a 2xx answer calls OnSuccess with its body, anything else fails.</summary>
    public class WebRequestProcess : Process
    {
        public enum MethodTypes { Get, Post }

        protected MethodTypes m_Method = MethodTypes.Get;
        protected string m_Data;
        protected readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        private readonly string m_Uri;

        public WebRequestProcess(string name, string uri) : base(name) { m_Uri = uri; }

        protected override IEnumerator ProcessFunc()
        {
            var request = new HttpRequestMessage(m_Method == MethodTypes.Post ? HttpMethod.Post : HttpMethod.Get, m_Uri);
            if (m_Data != null)
                request.Content = new StringContent(m_Data, Encoding.UTF8, "application/json");
            foreach (var header in m_Headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            Task<byte[]> task = UnityWebRequest.Send(request);
            yield return new WaitUntil(() => task.IsCompleted);
            if (task.Result == null)
                m_Status = ProcessStatus.Failed;
            else
                OnSuccess(Encoding.UTF8.GetString(task.Result));
        }

        protected virtual void OnSuccess(string requestResult) { }
    }

    public class DownloadFileProcess : Process
    {
        private readonly string m_Url;
        private readonly string m_FilePath;

        public DownloadFileProcess(string url, string filePath) : base("Download " + Path.GetFileName(filePath))
        {
            m_Url = url;
            m_FilePath = filePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            Task<byte[]> task = UnityWebRequest.Send(new HttpRequestMessage(HttpMethod.Get, m_Url));
            yield return new WaitUntil(() => task.IsCompleted);
            if (task.Result == null)
                m_Status = ProcessStatus.Failed;
            else
                File.WriteAllBytes(m_FilePath, task.Result);
        }
    }

    /// <summary>Reads an image that an assembly embeds; a missing resource fails.</summary>
    public class LoadTextureFromDllProcess : Process
    {
        private readonly Assembly m_Assembly;
        private readonly string m_ResourceName;
        public Texture2D Result { get; private set; }

        public LoadTextureFromDllProcess(Assembly assembly, string resourceName) : base("Load " + resourceName)
        {
            m_Assembly = assembly;
            m_ResourceName = resourceName;
        }

        protected override IEnumerator ProcessFunc()
        {
            using Stream stream = m_Assembly.GetManifestResourceStream(m_ResourceName);
            if (stream == null)
                throw new FileNotFoundException("No embedded resource " + m_ResourceName);
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            Result = new Texture2D(bytes.ToArray());
            yield break;
        }
    }
}

namespace WorldBuilder.Core.Processes
{
    using Nuro.Processes;

    /// <summary>Loads an image file from disk.</summary>
    public class DownloadImageWebRequestProcess : Process
    {
        private readonly string m_Path;
        private readonly Action<Texture2D> m_OnLoaded;
        public Texture2D Result { get; private set; }

        public DownloadImageWebRequestProcess(string name, string path, Action<Texture2D> onLoaded) : base(name)
        {
            m_Path = path;
            m_OnLoaded = onLoaded;
        }

        protected override IEnumerator ProcessFunc()
        {
            Result = new Texture2D(File.ReadAllBytes(m_Path));
            m_OnLoaded?.Invoke(Result);
            yield break;
        }
    }

    /// <summary>Thumbnails from the given image files and from the images that the load processes loaded (not scaled: no renderer here).</summary>
    public class CreateThumbnailsProcess : Process
    {
        private readonly List<string> m_ImagePaths;
        private readonly List<DownloadImageWebRequestProcess> m_LoadProcesses;
        public List<Texture2D> CreatedThumbnails { get; private set; }

        public CreateThumbnailsProcess(List<string> imagePaths, List<DownloadImageWebRequestProcess> loadProcesses, string name) : base(name)
        {
            m_ImagePaths = imagePaths;
            m_LoadProcesses = loadProcesses;
        }

        protected override IEnumerator ProcessFunc()
        {
            CreatedThumbnails = m_ImagePaths.Select(path => new Texture2D(File.ReadAllBytes(path)))
                .Concat(m_LoadProcesses.Where(p => p.Status == ProcessStatus.Success).Select(p => p.Result))
                .ToList();
            yield break;
        }
    }
}

namespace NuroWorldBuilderPlugins.AssetManagment
{
    using Nuro.Processes;

    /// <summary>Would load the asset into the scene; there is no scene here, so it only finishes.</summary>
    public class LoadLocalAssetProcess : Process
    {
        public LoadLocalAssetProcess(AssetMetaData metaData, IReferenceProvider referenceProvider) : base("Load " + metaData.Name) { }
    }
}
