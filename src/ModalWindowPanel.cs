/*
 * A reusable dialog with a header, content text, an optional image and up to three buttons.
 * ShowWindow fills every part, stores one callback per button and activates the panel. Confirm,
 * Cancel and Alternative run whichever callback the last ShowWindow stored. ClosePanel only
 * deactivates the object and leaves those callbacks in place.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModalWindowPanel : MonoBehaviour
{
	[Header("Header")]
	[SerializeField]
	private Transform _HeaderTransform;
	
	[SerializeField]
	private TextMeshProUGUI _HeaderText;
	
	[Header("Content")]
	[SerializeField]
	private Transform _ContentTransform;

	[SerializeField]
	private Transform _VerticalLayoutGroupTransform;

	[SerializeField]
	private Image _ContentImg;
	
	[SerializeField]
	private TextMeshProUGUI _ContentText;
	
	[Header("Footer")]
	[SerializeField]
	private Transform _FooterTransform;
	
	[SerializeField]
	private Button _ConfirmButton;
	
	[SerializeField]
	private TextMeshProUGUI _ConfirmText;
	
	[SerializeField]
	private Button _CancelButton;
	
	[SerializeField]
	private TextMeshProUGUI _CancelText;
	
	[SerializeField]
	private Button _AlternativeButton;
	
	[SerializeField]
	private TextMeshProUGUI _AlternativeText;

	private Action _OnConfirm;
	private Action _OnCancel;
	private Action _OnAlternative;

	public void Confirm()
	{
		_OnConfirm?.Invoke();
	}
	
	public void Cancel()
	{
		_OnCancel?.Invoke();
	}

	public void Alternative()
	{
		_OnAlternative?.Invoke();
	}

	public void ClosePanel()
	{
		gameObject.SetActive(false);
	}
	
	public void ShowPanel()
	{
		gameObject.SetActive(true);
	}
	
	public void ShowWindow(string header, string content, Sprite contentImg, string confirmText, string cancelText, string alternativeText, Action onConfirm, Action onCancel, Action onAlternative = null)
	{
		// The header row is hidden when header is null or empty.
		var showHeader = !string.IsNullOrEmpty(header);
		
		_HeaderText.text = header;
		_HeaderTransform.gameObject.SetActive(showHeader);
		

		// A null sprite hides the image object, so text-only dialogs show no leftover image from
		// an earlier call.
		if (contentImg != null)
		{
			_ContentImg.gameObject.SetActive(true);
			_ContentImg.sprite = contentImg;
		}
		else
		{
			_ContentImg.gameObject.SetActive(false);
		}
		_ContentText.text = content;
		_ContentTransform.gameObject.SetActive(true);
		
		// The alternative button appears only when a callback is given; a label alone does not
		// show it.
		var showAlternative = onAlternative != null;
		_AlternativeText.text = alternativeText;
		_OnAlternative = onAlternative;
		_AlternativeButton.gameObject.SetActive(showAlternative);
		
		// Confirm shows when onConfirm is given or confirmText is not "". Passing "" with a null
		// callback hides it, as TutorialView does on its first page.
		var showConfirm = onConfirm != null || confirmText != "";
		_ConfirmText.text = confirmText;
		_OnConfirm = onConfirm;
		_ConfirmButton.gameObject.SetActive(showConfirm);
		
		// Cancel shows on its label alone, whatever onCancel is; pressing it with a null callback
		// does nothing.
		var showCancel = !string.IsNullOrEmpty(cancelText);
		_CancelText.text = cancelText;
		_OnCancel = onCancel;
		_CancelButton.gameObject.SetActive(showCancel);
		
		_FooterTransform.gameObject.SetActive(true);
		
		ShowPanel();
	}
}
