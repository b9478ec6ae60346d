/*
 * Plays an adventure by stepping through the loader's command sequence one at a time. Initialize
 * positions the enumerator on the first command and Run hands the current command to the stage.
 * The stage calls back through onFinishCommand, which advances and runs the next command until the
 * sequence ends, then Finish shuts down the buttons and popup. Messages the stage reports are
 * grouped by speaker into a stack that the log popup displays.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class AdvPlayer : MonoBehaviour
{
    public Action onFinish;

    [SerializeField]
    private Button logButton;
    [SerializeField]
    private Button skipButton;

    private App.Model.Adv adv;
    private UI.Module.Adv.AdvStageModule advStage;
    private IEnumerator<AdvCommand> commands;
    private Stack<App.Model.AdvLog> logStack = new Stack<App.Model.AdvLog>();
    private string beforeCommand;
    private bool isChainCommand;
    private UI.Module.Adv.AdvLogPopup logPopup;

    public void Initialize(App.Model.Adv adv, AdvDataLoader loader, UI.Module.Adv.AdvStageModule advStage)
    {
        this.adv = adv;
        this.commands = loader.Commands().GetEnumerator();
        this.advStage = advStage;

        //最初のコマンドへ
        this.commands.MoveNext();

        //advStageの各コールイベントを登録
        this.advStage.onAddMessageLog = this.OnAddMessageLog;

        //各ボタンのイベント登録
        this.logButton.onClick.AddListener(OnClickLogButton);
        this.skipButton.onClick.AddListener(OnClickSkipButton);
    }

    public void Run()
    {
        AdvCommand command = this.commands.Current;
        // This callback is the only path that advances the sequence, so each command must signal
        // completion through it or playback stalls.
        command.onFinishCommand = this.OnFinishCommand;

        Debug.LogFormat("command:{0}, line:{1}", command.Command, command.line);
        this.advStage.Play(command);

        // The flag is true when this command has the same name as the previous one.
        // OnAddMessageLog uses it to append to the top log entry instead of starting a new one.
        this.isChainCommand = command.Command == this.beforeCommand;
        this.beforeCommand = command.Command;
    }

    public void Play()
    {
        this.advStage.Wait(false);
    }

    public void Stop()
    {
        this.advStage.Wait(true);
    }

    private void OnFinishCommand(AdvCommand command)
    {
        if (this.commands.MoveNext())
        {
            this.Run();
        }
        else
        {
            this.Finish();
        }
    }

    private void Finish()
    {
        //スキップ、ログボタン押下不可にする
        this.skipButton.interactable = false;
        this.logButton.interactable = false;

        //ログPopup終了
        if (this.logPopup != null)
        {
            Destroy(this.logPopup.gameObject);
        }

        // Finish runs both at normal end and after a skip.
        this.advStage.ReleaseDl();

        if (this.onFinish != null)
        {
            this.onFinish();
        }
        else
        {
            Debug.LogError("onFinish is null.");
        }
    }

    private void OnAddMessageLog(string charaname, string message)
    {
        // With an empty stack there is nothing to extend, so the first message always pushes a new
        // entry.
        App.Model.AdvLog log = logStack.Count == 0 ? null : this.logStack.Peek();

        if (log != null && log.charaname == charaname && this.isChainCommand)
        {
            log.messages.Add(message);
        }
        else
        {
            this.logStack.Push(new App.Model.AdvLog(){ charaname = charaname, messages = new List<string>(){ message } });
        }
    }

    public void SetSkipButtonActive(bool isActive)
    {
        this.skipButton.gameObject.SetActive(isActive);
    }

    private void OnClickSkipButton()
    {
        this.StartCoroutine(SkipRoutine());
    }

    private IEnumerator SkipRoutine()
    {
        this.advStage.Skip();
        //チュートリアルアドベンチャー2の場合、
        //まだキャラネームを入力してない場合はここで呼ぶ
        {
            if (TutorialManager.Instance.IsTutorialAdv2(this.adv.id) && !TutorialManager.Instance.IsComplateStep(TutorialManager.Step.Nickname))
            {
                this.advStage.Blackout(500);
                yield return TutorialManager.Instance.ShowNameInputPopup();
            }
        }
        // Finish is reached only after the name input yield completes.
        this.Finish();
    }

    private void OnClickLogButton()
    {
        this.advStage.LogActive(true);
        // The popup is created once and reused on later opens until Finish destroys it.
        if (this.logPopup == null)
        {
            this.logPopup = ModuleFactory.CreateModule<UI.Module.Adv.AdvLogPopup>();
        }

        Hashtable options = new Hashtable();
        // The popup receives the same stack instance, so entries added later show on the next
        // open.
        options.Add(UI.Module.Adv.AdvLogPopup.Keys.LogStack, this.logStack);

        // The close callback turns LogActive off, pairing with the true set on opening.
        Singleton<SceneManager>.Instance.AddPopup(this.logPopup, null, (UI.Module.Common.Popup.PopupBase popup) => {
            this.advStage.LogActive(false);
        }, options);
    }
}
