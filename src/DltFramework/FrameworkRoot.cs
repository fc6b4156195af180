/*
 * Boots the framework from Start. It creates the manager singletons, registers every window and
 * scene component in the active scene (inactive ones too), and then starts the scene components.
 * Last, it loads the account list into the account selection window. Update then drives the timer
 * tasks every frame.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DltFramework
{
    /// <summary>
    /// 框架启动：创建各管理组件，注册全部界面与场景组件，再启动场景组件
    /// </summary>
    public class FrameworkRoot : MonoBehaviour
    {
        public AudioData audioData;
        public string accountFileName = "AccountList.json";

        private void Start()
        {
            TaskFrameComponent.Instance = new TaskFrameComponent();
            ViewFrameComponent.Instance = new ViewFrameComponent();
            SceneLoadFrameComponent.Instance = new SceneLoadFrameComponent();
            // The effect AudioSource is added to this object.
            AudioFrameComponent.Instance = new AudioFrameComponent(audioData, gameObject.AddComponent<AudioSource>());
            var listenerFrameComponent = new ListenerFrameComponent();
            ListenerFrameComponent.Instance = listenerFrameComponent;

            foreach (var view in DataFrameComponent.Hierarchy_GetAllObjectsInScene<BaseWindow>())
            {
                listenerFrameComponent.Register(view);
                // Registering runs the window's InitView and InitListener and then hides it.
                ViewFrameComponent.Instance.Register(view);
            }
            // Every scene component is registered before any starts, so StartComponent can reach
            // any other one through ListenerFrameComponent.Instance.
            var sceneComponents = DataFrameComponent.Hierarchy_GetAllObjectsInScene<SceneComponent>();
            foreach (var sceneComponent in sceneComponents)
            {
                listenerFrameComponent.Register(sceneComponent);
            }
            foreach (var sceneComponent in sceneComponents)
            {
                sceneComponent.StartComponent();
            }

            // The list is read from StreamingAssets as JSON. A missing or malformed file throws
            // here and skips the account setup below.
            var accounts = JsonUtil.FromJson<List<LoginData>>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, accountFileName)));
            for (int i = 0; i < accounts.Count; i++)
            {
                // This call goes through the dynamic dispatcher, so AddAccountSelectItem must
                // carry [AddListenerEvent] or the call fails at run time. The loop index i becomes
                // the item index.
                ListenerFrameComponent.Instance.accountSelect.AddAccountSelectItem(i, accounts[i].userName, accounts[i].password, accounts[i].name);
            }
            ListenerFrameComponent.Instance.accountSelect.SetDefaultAccountData();
        }

        private void Update()
        {
            TaskFrameComponent.Instance.Update(Time.deltaTime);
        }
    }
}
