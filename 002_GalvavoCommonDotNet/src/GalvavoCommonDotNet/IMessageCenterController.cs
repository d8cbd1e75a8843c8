/*
 * Declares four commands, a bool query and a three-value state enum.
 */
namespace GalvavoCommonDotNet
{
	public interface IMessageCenterController
	{
		void Buy();
		void Try();
		void Unlock();
		void Extend();
		bool IsExtended();
	}

	public enum MessageCenterState
	{
		Solicitation, ExpiredExtendable, Expired
	}
}
