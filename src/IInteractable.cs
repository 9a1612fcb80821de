/*
 * Interaction contract taking the acting PlayerInteractor, for prompt text, an eligibility check
 * and execution.
 */
using UnityEngine;

public interface IInteractable
{
    // プレイヤーが対象に近づいたときに表示するプロンプト文言。
    string GetInteractText(PlayerInteractor interactor);

    // インタラクト入力成立時に対象側の処理を実行します。
    void Interact(PlayerInteractor interactor);

    bool CanInteract(PlayerInteractor interactor);
}
