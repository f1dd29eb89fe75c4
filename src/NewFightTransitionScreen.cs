/*
 * Drives the door transition screen shown before a fight or the city map. Opening it disables
 * gestures, starts a camera zoom-out and runs a state-machine graph whose name comes from the
 * static NextDestination. While the graph runs, Update copies its progress into the loading bar
 * and texts, and each state init decides whether the cancel button and progress widgets are
 * visible. When the graph reports done, the screen closes itself; cancelling undoes the zoom and
 * gesture lock, stops the graph and closes the screen. Door open and close calls are forwarded to
 * subscribers and copied into the tutorial manager's door flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.FSM;
using BrareLix.Model;
using BrareLix.Controller;

public class NewFightTransitionScreen : MonoBehaviour
{
    public enum TransitionDestination { Fight, CityMap }

    /// <summary>
    /// Public add/remove accessors over a private event, so outside code can subscribe but only
    /// this class can raise it.
    /// </summary>
    public event Action OnDoorHasOpened
    {
        add { OnDoorOpened_internal += value; }
        remove { OnDoorOpened_internal -= value; }
    }
    private event Action OnDoorOpened_internal;

    public event Action OnDoorHasClosed
    {
        add { OnDoorClosed_internal += value; }
        remove { OnDoorClosed_internal -= value; }
    }
    private event Action OnDoorClosed_internal;

    private Animation           anim;

    public Button               CancelButton;
    public Text                 Text1;
    public Text                 Text2;
    public Image                LoadingBar;
    public GameObject 			LoadingBarContainer;

    private GraphRunner         graphRunner;
    public bool                 verbose;

    private static TransitionDestination _destination;
    public static TransitionDestination NextDestination
    {
        get
        {
            return _destination;
        }

        // Setting the destination also picks the graph name that RunGraph will load, so assign it
        // before the screen opens.
        set
        {
            _destination = value;

            switch (_destination)
            {
                case TransitionDestination.Fight:
                    _destinationGraphName = "LocalOrPhotonFight";
                    break;
                case TransitionDestination.CityMap:
                    _destinationGraphName = "CityScene";
                    break;
            }
        }

    }

    /// <summary>
    /// Only written by the NextDestination setter; because it is static, the choice carries over to
    /// every instance of this screen.
    /// </summary>
    private static string		_destinationGraphName;

    private CameraController _cameraController;
    private GestureListener 	_gestureListener;

    public void Awake()
    {
        anim = GetComponent<Animation>();
        _cameraController = FindObjectOfType<CameraController>();
        _gestureListener = GameObject.FindObjectOfType<GestureListener>();
        // The runner is created in Awake so Start can subscribe to its state events before any
        // graph runs.
        graphRunner = gameObject.AddComponent<BoomizGraphRunner>();
    }

    // Use this for initialization
    public void Start()
    {
        graphRunner.OnStateInit += OnStateInit;
        graphRunner.OnStateRun += OnStateRun;
        graphRunner.OnStateDone += OnStateDone;
        graphRunner.OnStateStop += OnStateStopped;
    }

    /// <summary>
    /// The gesture listener and camera controller are looked up again on each open, so objects
    /// present at open time are used rather than those found in Awake.
    /// </summary>
    public void OnOpen()
    {
        // disable gestures
        _gestureListener = FindObjectOfType<GestureListener>();
        if (_gestureListener != null)
        {
            _gestureListener.DeactivateInteraction();
        }

        // start zoom out camera
        _cameraController = FindObjectOfType<CameraController>();
        if (_cameraController != null)
        {
            _cameraController.StartZoomOut();
        }

        LoadingBar.fillAmount = 0;
        Text1.text = string.Empty;
        Text2.text = string.Empty;
        // Progress widgets are reset first so values left from a previous run are not shown before
        // the first state init.
        RunGraph();
    }

    public void OnDoorOpened()
    {
        if (OnDoorOpened_internal != null)
        {
            OnDoorOpened_internal();
        }

        if (SingletonMonoBehaviour<TutorialManager>.IsInstantiated)
            SingletonMonoBehaviour<TutorialManager>.Instance.IsDoorOpened = true;
    }

    public void OnDoorClosed()
    {
        if (OnDoorClosed_internal != null)
        {
            OnDoorClosed_internal();
        }
        if (SingletonMonoBehaviour<TutorialManager>.IsInstantiated)
            SingletonMonoBehaviour<TutorialManager>.Instance.IsDoorOpened = false;
    }

    /// <summary>
    /// Reverses OnOpen: besides stopping the graph, it undoes the zoom and the gesture lock, and
    /// deactivates the object after CloseScreen.
    /// </summary>
    public void OnCancelButtonPressed()
    {
        // stop zoom out camera
        if (_cameraController != null)
        {
            _cameraController.StopZoomOut();
        }

        graphRunner.Stop();

        if (_gestureListener != null)
        {
            _gestureListener.ActivateInteraction();
        }

        GetComponent<BaseScreenScript>().CloseScreen();
		gameObject.SetActive(false);
    }

    public void RunGraph()
    {
        // check if our graph runner is currently running, if so we need to stop it.

        if (graphRunner != null)
        {
            // A runner that is still running must be stopped before Init and Run can reuse it for
            // the new graph.
            if (graphRunner.Progress.IsRunning)
            {
                // stop running the graph so that we can start using this runner again.
                graphRunner.Stop();
            }
        }

        FSMContext context = new FSMContext();
        context.Set("GraphName", _destinationGraphName);
        context.Set("Verbose", verbose ? 1f : 0f);

        graphRunner.Init(ref context);

        graphRunner.Run();
    }

    public void CloseDoor()
    {
        if (anim != null)
        {
            anim.Play("NewFightEntryDoors_Close");
        }
    }

    public void OpenDoor()
    {
        if (anim != null)
        {
            anim.Play("NewFightEntryDoors_Open");
        }
    }

    #region events


    public void OnStateInit(IFSMState _state)
    {
        // Each node decides its own cancel button and progress visibility; values are pushed
        // immediately so they show before the next Update.
        if (graphRunner.CurrentNode.Value.ShowCancelButton)
            CancelButton.gameObject.SetActive(true);
        else
            CancelButton.gameObject.SetActive(false);

        if (graphRunner.CurrentNode.Value.ShowAdvancement)
        {
            LoadingBar.fillAmount = graphRunner.Progress.Completion;
            Text1.text = graphRunner.Progress.Information1;
            Text2.text = graphRunner.Progress.Information2;
			LoadingBarContainer.SetActive(true);
			Text1.gameObject.SetActive(true);
			Text2.gameObject.SetActive(true);
        }
        else
        {
			LoadingBarContainer.SetActive(false);
			Text1.gameObject.SetActive(false);
			Text2.gameObject.SetActive(false);
        }
    }

    public void OnStateRun(IFSMState _state)
    {
        // we don't need an update here.
    }

    public void OnStateStopped(IFSMState _state)
    {

    }

    public void OnStateDone(IFSMState _state)
    {
        // we don't need an update here.
    }


    public void OnGraphExecuted()
    {
        // hide the actual screen.
        GetComponent<BaseScreenScript>().CloseScreen();
    }

    #endregion
    // Update is called once per frame
    public void Update()
    {
        // Progress is copied every frame only while running and only for nodes that show
        // advancement; a null CurrentNode skips the copy.
        if (graphRunner.Progress.IsRunning)
        {
            if (graphRunner.CurrentNode != null)
            {
                if (graphRunner.CurrentNode.Value.ShowAdvancement)
                {
                    LoadingBar.fillAmount = graphRunner.Progress.Completion;
                    Text1.text = graphRunner.Progress.Information1;
                    Text2.text = graphRunner.Progress.Information2;
                }
            }
        }

        // Completion is handled here by polling rather than through the state events: the screen
        // is closed, then the runner is stopped.
        if (graphRunner.Progress.IsDone)
        {
            OnGraphExecuted();
            graphRunner.Stop();
        }
    }

}
