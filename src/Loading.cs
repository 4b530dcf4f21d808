/*
 * Shows one loading overlay while any caller holds a named key. Enable and Disable add and remove
 * keys in a static dictionary, and CheckInstance then reconciles the overlay. It creates the
 * overlay from the Loading asset when a key is held. When no key is held, it plays a shrink
 * animation in Update if the object is active with a panel, and otherwise destroys the overlay at
 * once.
 */
using UnityEngine;
using Catris;
using System.Collections.Generic;

public class Loading : MonoBehaviour
{
	/// <summary>
	/// 싱글톤 인스턴스
	/// </summary>
	private static Loading m_instance;

	/// <summary>
	/// 로딩 중인지를 저장하는 프로퍼티
	/// </summary>
	public static bool isEnable
	{
		get
		{
			// False while the overlay is shrinking away, even though the object still exists.
			return m_instance != null && !m_instance.m_hideAnim;
		}
	}

	/// <summary>
	/// 인스턴스의 존재 여부를 체크하고 없는 경우 인스턴스를 생성하기 위한 메소드
	/// </summary>
	private static void CheckInstance()
	{
		bool enable = false;

		// Disable removes keys and Enable stores only true, so any entry turns the overlay on.
		if(m_list.Count > 0)
		{
			foreach(KeyValuePair<string, bool> kv in m_list)
			{
				if(kv.Value)
				{
					enable = true;

					break;
				}
			}
		}

		if (enable)
		{
			if (m_instance == null)
			{
				m_instance = Instantiate(ResourcesManager.LoadAsset<GameObject>("Loading")).GetComponent<Loading>();
			}
			// Calling init on an existing instance cancels a running hide animation, so an Enable
			// during the shrink restores full size.
			m_instance.init();
		}
		else
		{
			if (m_instance != null)
			{
				if(m_instance.gameObject.activeSelf && m_instance.loadingPanel != null)
				{
					m_instance.m_hideAnim = true;
				}
				else
				{
					Destroy(m_instance.gameObject);
					m_instance = null;
				}
			}
		}
	}

	public float m_hideAnimTime = 0.3f;
	private bool m_hideAnim = false;
	public float m_hideAnimTimer = 0.0f;

	private static Dictionary<string, bool> m_list = new Dictionary<string, bool>();

	public static void Disable(string name)
	{
		if (m_list.ContainsKey(name))
		{
			m_list.Remove(name);
		}

		CheckInstance();
	}

	public static void Enable(string name)
	{
		if (m_list.ContainsKey(name))
		{
			m_list[name] = true;
		}
		else
		{
			m_list.Add(name, true);
		}

		CheckInstance();
	}
	
	/// <summary>
	/// 초기화 함수
	/// </summary>
	private void init()
	{
		m_hideAnim = false;
		m_hideAnimTimer = .0f;
		m_hideAnimTime = 0.3f;
		if (loadingPanel != null)
		{
			loadingPanel.localScale = Vector3.one;
		}
		gameObject.SetActive(true);
	}

	public Transform loadingPanel;

	/// <summary>
	/// 업데이트 함수
	/// </summary>
	private void Update()
	{
		if(m_hideAnim)
		{
			m_hideAnimTimer += Time.deltaTime;
			float scale = m_hideAnimTimer / m_hideAnimTime;
			scale = scale <= 1.0f ? scale : 1.0f;
			if(loadingPanel != null)
			{
				loadingPanel.localScale = Vector3.one * Easing.EaseInOut(1.0f - scale, EasingType.Cubic);
			}

			// The panel shrinks with a cubic ease but is destroyed when scale reaches 0.6, so with
			// m_hideAnimTime 0.3 it goes after about 0.18 seconds.
			if(scale >= 0.6)
			{
				Destroy(m_instance.gameObject);
				m_instance = null;
			}
		}
	}

	/// <summary>
	/// 싱글톤 인스턴스를 외부에서 참조하기 위한 프로퍼티
	/// </summary>
	public static Loading Instance
	{
		get
		{
			return m_instance;
		}
	}
}
