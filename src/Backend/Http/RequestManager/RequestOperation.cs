using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager
{
	/// <summary>
	/// Class description a single async operation with cancellation support.
	/// </summary>
	public abstract class RequestOperation<T> : IRequestOperation
	{
		/// <summary>
		/// Subclasses write this when they start sending, and RequestQueue reads it through
		/// RequestSend, possibly on another thread. Volatile keeps that read current.
		/// </summary>
		protected volatile bool requestSend;
		
		protected RequestOperation(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}
		
		/// <summary>
		/// Asynchronous request operation send. The operation can be cancelled
		/// by its <see cref="CancellationToken"/>.
		/// </summary>
		/// <returns>The result of the operation.</returns>
		public abstract Task<T> SendAsync();

		/// <summary>
		/// Gets whether this operation has been sent over the network.
		/// </summary>
		public bool RequestSend => requestSend;
		public CancellationToken CancellationToken { get; }
		/// <summary>
		/// With CancellationToken.None this is always false.
		/// </summary>
		public bool IsCancelled => CancellationToken.IsCancellationRequested;
	}
}
