/*
 * A state that loads a scene asynchronously by name and finishes when the scene-loaded callback
 * reports that scene. With AllowSceneActivation false the loaded scene waits until LoadActiveScene
 * or ActiveLoadedScene allows activation, and the state stays running until then.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BrareLix.Controller;
using System;

namespace BrareLix.FSM
{
    [InputValue("SceneName", typeof(string))]
    [InputValue("AllowSceneActivation", typeof(bool))]
    [InputValue("BeginToLoadAtRun", typeof(bool))]
    [InputValue("Verbose", typeof(float))]
    [OutputValue(0, "SUCCESS")]
    [OutputValue(-1, "FAILURE")]
    public class SceneLoader : MonoBehaviour, IFSMState
    {
        private string _sceneName;
        private bool _allowSceneActivation;
        private bool _beginToLoadAtRun;
        private AsyncOperation _sceneLoadingOperation;
        private float _verboseLevel;

        private StateCompletionInfo _comp = new StateCompletionInfo();
        public StateCompletionInfo Progress { get { return _comp; } }

        /// <summary>
        /// Api call
        /// </summary>
        public void LoadActiveScene()
        {
            if (_sceneLoadingOperation != null)
                _sceneLoadingOperation.allowSceneActivation = true;
        }

        public void Init(ref FSMContext pContext)
        {
            _comp.IsDone = false;
            _comp.IsRunning = false;
            _sceneName = pContext.GetString("SceneName");
            _allowSceneActivation = (Boolean)pContext.Get("AllowSceneActivation");
            _beginToLoadAtRun = (Boolean)pContext.Get("BeginToLoadAtRun");
            pContext.TryGetFloat("Verbose", ref _verboseLevel);
        }

        public void Run()
        {
            // With BeginToLoadAtRun false nothing starts here and the state stays idle, so
            // GraphRunner calls Run each frame until LoadScene is called from outside.
            if (_beginToLoadAtRun)
            {
                LoadScene(_sceneName);
            }
        }

        public void Stop()
        {
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            _comp.IsRunning = false;
            _comp.IsDone = false;
            _comp.Completion = 0f;
        }

        public void LoadScene()
        {
            LoadScene(_sceneName);
        }

        public void LoadScene(string pSceneName)
        {
            _sceneLoadingOperation = SceneManager.LoadSceneAsync(pSceneName); //Will trigger SceneManager_sceneLoaded;
            // Without activation Unity holds the load at progress 0.9, so completion tops out
            // there until activation is allowed.
            _sceneLoadingOperation.allowSceneActivation = _allowSceneActivation;
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;

            // Marking running here stops GraphRunner from calling Run again.
            _comp.IsRunning = true;
        }

        public void ActiveLoadedScene()
        {
            _sceneLoadingOperation.allowSceneActivation = true;
        }

        public void Update()
        {
            if (_comp.IsRunning)
            {
                // Mirrors the load's progress each frame while running; the callback later sets 1.
                _comp.Completion = _sceneLoadingOperation.progress;
            }
        }

        private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            // Other scenes loading meanwhile are ignored; only the matching name finishes the
            // state and removes the handler.
            if (arg0.name == _sceneName)
            {
                if (_verboseLevel > 0)
                    Debug.Log("Loading scene is done");

                _sceneLoadingOperation.allowSceneActivation = _allowSceneActivation;
                _comp.IsRunning = false;
                _comp.IsDone = true;
                _comp.Completion = 1f;
                SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            }
        }

        public int GetOutputValue()
        {
            return 0;
        }
    }
}
