/*
 * Shows a 0–5 star rating by toggling star objects, and animates newly gained stars popping in
 * after a merge.
 */
using UnityEngine;

namespace Base.UI.CarList
{
	public class CarStars : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] m_stars;

		private int m_number = -1;

		public int Number
		{
			get
			{
				return m_number;
			}
			set
			{
				// Values are clamped, so 7 becomes 5; the initial -1 makes the first assignment
				// always refresh.
				value = Mathf.Clamp(value, 0, 5);
				if (value != m_number)
				{
					m_number = value;
					for (int i = 1; i < m_stars.Length; i++)
					{
						m_stars[i].SetActive(i <= value);
					}
				}
			}
		}

		public System.Collections.IEnumerator IShowMerge(int finalStars, float delay)
		{
			System.Collections.Generic.List<RectTransform> affectedStars = new System.Collections.Generic.List<RectTransform>();
			// Stars are collected before Number changes: going from 2 to 4, stars 3 and 4 bounce
			// in.
			for (int i = Number + 1; i <= finalStars; i++)
			{
				affectedStars.Add((RectTransform)m_stars[i].transform);
			}
			Number = finalStars;
			foreach (RectTransform t in affectedStars)
			{
				t.transform.localScale = Vector3.zero;
				LeanTween.scale(t, Vector3.one, delay).setEase(LeanTweenType.easeOutBounce);
			}
			yield return new WaitForSeconds(delay);
		}
	}
}
