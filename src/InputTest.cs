/*
 * Logs a message for each input path that registers a press this frame: the legacy Jump button,
 * the legacy Space key and the Input System Space key. A single Space press can therefore log up
 * to three lines.
 */
using UnityEngine;
using UnityEngine.InputSystem; // 新しい入力システムを使うための記述

public class InputTest : MonoBehaviour
{
    void Update()
    {
        // --- 古い入力方法（Input.GetKey） ---
        // ゲームパッドの下ボタンなどを想定して「Jump」をチェックします
        if (Input.GetButtonDown("Jump"))
        {
            Debug.Log("【成功】古い入力(Old): Jumpボタンが反応しました！");
        }

        // 古い方法でのスペースキー
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Debug.Log("【成功】古い入力(Old): Spaceキーが反応しました！");
        }


        // --- 新しい入力方法（Input Action / INPUTSYSTEM） ---
        // キーボードのスペースキーが押された瞬間をチェックします
        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            Debug.Log("【成功】新しい入力(New): Spaceキーが反応しました！");
        }
    }
}
