/*
 * Two static helpers: a bisection search for the time at which an AnimationCurve reaches a value,
 * and a lowercase hex MD5 digest of a string's UTF-8 bytes.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

public class LanrevioUtils
{
	/// <summary>
	/// Moves left when the curve is above the target, so it converges only on a rising curve; the
	/// step halves from 0.5 and stops at 0.001 or below, giving at most nine evaluations, and the
	/// last adjusted time is returned without being evaluated again.
	/// </summary>
	public static float FindCurveValue(AnimationCurve curve, float lookFor)
	{
		float start = 0.5f;
		float change = 0.5f;
		float result = 0f;
		for (; change > 0.001f; change /= 2.0f)
		{
			result = curve.Evaluate(start);
			if (result > lookFor)
			{
				start -= change;
			}
			else if (result < lookFor)
			{
				start += change;
			}
			else
			{
				break;
			}
		}
		return start;
	}

	public static String MD5(String strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		String hashString = string.Empty;
		
		// Each byte becomes two lowercase hex digits, so 10 becomes "0a" and 16 bytes give 32
		// characters.
		for (int x = 0; x < hashBytes.Length; x++) hashString += Convert.ToString(hashBytes[x], 16).PadLeft(2, '0');
			
		return hashString.PadLeft(32, '0');
	}
}
