/*
 * Integer wrapper that stores a check hash mixing its value, a fixed salt and the current game
 * session ID, so isValid can tell whether the value changed outside its methods. The constructor,
 * Add and the arithmetic operators recompute the hash, while comparisons and equality use only the
 * raw values. Since the hash includes the session ID, values made before Game.NewSessionID runs
 * again stop passing isValid unless rebuilt, for example with Clone.
 */
using UnityEngine;

public class secureint {
	
	const int salt = 591751049;

	int realValue;
	int hash;
	
	public secureint(){
		// Leaves hash at 0 and does not touch Game.Singleton.
		realValue = 0;
	}
	
	public secureint(int value){
		realValue = value;
		// Reading Game.Singleton here may create a Game object if the scene has none.
		hash = realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID();
	}
	
	public void Add(int value){
		realValue += value;
		hash = realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID();
	}

	public bool isValid(){
		return (hash == (realValue.GetHashCode() ^ salt ^ Game.Singleton.SessionID()) && Game.Singleton.SessionIDValid());
	}

	/// <summary>
	/// Rehashes the same value under the current session ID.
	/// </summary>
	public secureint Clone(){
		return new secureint(realValue);
	}
	
	public override string ToString(){
		return realValue.ToString();
	}
	
	/// <summary>
	/// Equal values give equal hash codes, matching Equals.
	/// </summary>
	public override int GetHashCode(){
		return realValue.GetHashCode();
	}

	public override bool Equals(object obj) {
	    if (!(obj is secureint)) {
	        return false;
	    }
	    // Goes through operator ==, which compares values.
	    return this == (secureint) obj;
	}

	public static int Comparison(secureint f1, secureint f2){
		if (f1.realValue < f2.realValue) return -1;
		else if (f1.realValue > f2.realValue) return 1;
		return 0;
	}
	
	/// <summary>
	/// Each assigned int becomes a new instance hashed under the current session.
	/// </summary>
	public static implicit operator secureint(int x){
		return new secureint(x);
	}
	
	/// <summary>
	/// Returns the value without checking isValid.
	/// </summary>
	public static explicit operator int(secureint x){
		return x.realValue;
	}
	
	/// <summary>
	/// Sum and difference are new secureints, hashed under the current session ID.
	/// </summary>
	public static secureint operator +(secureint f1, secureint f2){
		return new secureint(f1.realValue + f2.realValue);
	}
	
	public static secureint operator -(secureint f1, secureint f2){
		return new secureint(f1.realValue - f2.realValue);
	}
	
	/// <summary>
	/// The ordering operators throw on null, because Comparison reads both values.
	/// </summary>
	public static bool operator <(secureint f1, secureint f2){
		return Comparison(f1, f2) < 0;
	}
	
	public static bool operator >(secureint f1, secureint f2){
		return Comparison(f1, f2) > 0;
	}
	
	public static bool operator ==(secureint f1, secureint f2){
		// Two nulls are equal and a null never equals an instance; the object casts keep this from
		// recursing into the operator.
		if ((object)f1 == null || (object)f2 == null) return (object)f1 == (object)f2;
		return Comparison(f1, f2) == 0;
	}
	
	public static bool operator !=(secureint f1, secureint f2){
		return !(f1 == f2);
	}
	
	public static bool operator <=(secureint f1, secureint f2){
		return Comparison(f1, f2) <= 0;
	}
	
	public static bool operator >=(secureint f1, secureint f2){
		return Comparison(f1, f2) >= 0;
	}
}
