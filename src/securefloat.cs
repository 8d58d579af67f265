/*
 * Float wrapper that keeps a check value beside its number: the number's hash XOR a fixed salt XOR
 * Game's current session id. isValid recomputes the check value and compares it, and also requires
 * Game to report the session id valid. Arithmetic and the conversions from float and int build new
 * instances with fresh check values.
 */
using UnityEngine;

public class securefloat {
	private const int salt = 0x12345678;
	private float realValue;
	private int hash;
	
	public securefloat() {
		realValue = 0f;
	}
	public securefloat(float value) {
		realValue = value;
		// The check value uses the session id at creation, so if that id changes, existing
		// instances fail isValid.
		hash = realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID();
	}
	
	// Increment value in place
	public void Add(float value) {
		realValue += value;
		hash = realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID();
	}
	
	public bool isValid() {
		return hash == (realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID()) && Game.Singleton.SessionIDValid();
	}
	
	// Clone
	public securefloat Clone() {
		return new securefloat(realValue);
	}

	// Overrides
	public override string ToString() {
		return realValue.ToString();
	}
	public override int GetHashCode() {
		// Hashes only the number, matching == and Equals, which also ignore the check value.
		return realValue.GetHashCode();
	}
	public override bool Equals(object obj) {
		if (!(obj is securefloat)) return false;
		return this == (securefloat)obj;
	}
	
	/// <summary>
	/// Returns 0 whenever neither less nor greater holds, which includes any comparison involving
	/// NaN.
	/// </summary>
	public static int Comparison(securefloat f1, securefloat f2) {
		if (f1.realValue < f2.realValue) return -1;
		if (f1.realValue > f2.realValue) return 1;
		return 0;
	}
	
	// Conversions
	public static implicit operator securefloat(float x) {
		return new securefloat(x);
	}
	public static explicit operator float(securefloat x) {
		return x.realValue;
	}
	public static implicit operator securefloat(int x) {
		return new securefloat(x);
	}
	public static explicit operator int(securefloat x) {
		// Truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
		return (int)x.realValue;
	}
	
	// Standard operators
	public static securefloat operator +(securefloat f1, securefloat f2) {
		return new securefloat((float)f1 + (float)f2);
	}
	public static securefloat operator -(securefloat f1, securefloat f2) {
		return new securefloat((float)f1 - (float)f2);
	}
	
	public static bool operator <(securefloat f1, securefloat f2) {
		return Comparison(f1,f2) < 0;
	}
	public static bool operator >(securefloat f1, securefloat f2) {
		return Comparison(f1,f2) > 0;
	}
	public static bool operator ==(securefloat f1, securefloat f2) {
		// Two nulls are equal and a single null equals nothing; otherwise the numbers are
		// compared.
		if ((object)f1 == null || (object)f2 == null) return (object)f1 == (object)f2;
		return Comparison(f1,f2) == 0;
	}
	public static bool operator !=(securefloat f1, securefloat f2) {
		return !(f1 == f2);
	}
	public static bool operator <=(securefloat f1, securefloat f2) {
		return Comparison(f1,f2) <= 0;
	}
	public static bool operator >=(securefloat f1, securefloat f2) {
		return Comparison(f1,f2) >= 0;
	}
}
