/*
 * Pairs tab buttons with panels by index: clicking the tab at index i shows panel i, hides the
 * rest and marks only that tab selected. Start wires the existing pairs and opens the first;
 * AddTab clones a tab and a panel from their models and appends them as a new pair.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TabbedViewScript : MonoBehaviour {

    #region Public
    public List<TabElementScript> TabList;
    public List<RectTransform> PanelList;

    public Transform TabPanel;
    public Transform PanelPanel;

    public GameObject TabModel;
    public GameObject PanelModel;
    #endregion

    #region Unity functions
    void Start() {
        Init();
    }
    #endregion

    #region Private
    private void Init() {
        // Only indexes present in both lists get a listener; extra tabs stay inert.
        for (int i = 0; i < Mathf.Min(TabList.Count, PanelList.Count); ++i) {
            // Copied on each pass so every listener keeps its own index rather than the loop's
            // final value.
            int idx = i;
            TabList[i].TabButton.onClick.AddListener(delegate {
                SwitchTo(idx);
            });
        }

        if (TabList.Count > 0 && PanelList.Count > 0)
            SwitchTo(0);
    }
    #endregion

    #region Public Methods
    public void SwitchTo(int pIndex) {
        // Out-of-range indexes are ignored, leaving the current panel shown.
        if (pIndex < 0 || pIndex >= PanelList.Count)
            return;

        for (int i = 0; i < PanelList.Count; ++i) {
            if (i == pIndex) {
                PanelList[i].gameObject.SetActive(true);
                if (i < TabList.Count)
                    TabList[i].IsSelected = true;
            } else {
                PanelList[i].gameObject.SetActive(false);
                if (i < TabList.Count)
                    TabList[i].IsSelected = false;
            }
        }
    }

    public void AddTab() {
        GameObject tabgo = Instantiate(TabModel);
        // Strips the suffix Unity adds to clones, e.g. "Tab(Clone)" becomes "Tab".
        tabgo.name = tabgo.name.Substring(0, tabgo.name.IndexOf("(Clone)"));
        TabElementScript tes = tabgo.GetComponent<TabElementScript>();

        GameObject panelgo = Instantiate(PanelModel);

        tes.transform.SetParent(TabPanel, false);
        TabList.Add(tes);
        int idx = TabList.Count - 1;
        tes.TabButton.onClick.AddListener(delegate {
            SwitchTo(idx);
        });

        panelgo.transform.SetParent(PanelPanel, false);
        panelgo.name = panelgo.name.Substring(0, panelgo.name.IndexOf("(Clone)"));
        PanelList.Add((RectTransform)panelgo.transform);
    }
    #endregion
}
