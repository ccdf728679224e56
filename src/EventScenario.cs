using UnityEngine;
using Pelrania;
using FullInspector;

/// <summary>
/// イベントシナリオ
/// </summary>
public class EventScenario : MonoBehaviour 
{
    // シングルトン
    static EventScenario instance_ = null;

    // コンストラクタ
    public EventScenario()
    {
    }

    /// <summary>
    /// The last Awake wins; there is no guard against a second instance.
    /// </summary>
    private void Awake()
    {
        instance_ = this;
    }

    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    // インスタンスの取得
    public static EventScenario inst
    {
        // Null until an instance has run Awake.
        get { return instance_; }
    }  
}
