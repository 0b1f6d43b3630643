/*
 * Pairs two async callbacks: DataCheck yields a bool, and Sync yields an UpdateInfo<int>.
 */
using System;
using System.Threading.Tasks;

using NorsaLix.BaseKit.Views.OnBoarding;


namespace NorsaLix.BaseKit.Services
{
	public class SynchParams
	{
		public Func<Task<bool>> DataCheck { get; set; }
		public Func<Task<UpdateInfo<int>>> Sync { get; set; }
	}
}
