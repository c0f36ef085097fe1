/*
 * Defines the callback signature for canvas events, receiving the sender and CanvasEventArgs.
 */
namespace Canvas2D {
  public delegate void CanvasEventHandler(object sender, CanvasEventArgs e);
}
