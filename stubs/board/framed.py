# Part of a stand-in for a real board (a device this machine lacks): answers the framed serial
# download protocol of src/SerialPortProtocol.cs, in UART or USB mode, and keeps the files it gets.

import binascii
import errno
import os
import re
import select
import sys
import termios
import time

FLAG = 0x7E
ESCAPE = 0x7C
ACK = b'\x00a'
NACK = b'na'
HANDSHAKE_UART = b'\x7eenter_download\x7e'
HANDSHAKE_USB = b'\x7eenter_usb_download\x7e'

COMMANDS = {
    0x46F0: 'Connect',
    0x46F1: 'Start',
    0x46F2: 'Continue',
    0x46F3: 'Finish',
    0x46F4: 'Execute',
    0x46F5: 'ModifyBaudRate',
    0x46F6: 'Complete',
}
FAIL_NAMES = ('handshake', 'connect', 'baudrate', 'start', 'continue', 'finish', 'execute',
              'complete')
FAIL_OF_COMMAND = {
    'Connect': 'connect',
    'ModifyBaudRate': 'baudrate',
    'Start': 'start',
    'Continue': 'continue',
    'Finish': 'finish',
    'Execute': 'execute',
}
MEDIA = ('NOR', 'NAND', 'EMMC', 'SDIO')

# A handshake is answered again only when the program is still sending them this long after
# the last answer, that is when it evidently lost that answer.
HANDSHAKE_REPEAT = 1.5
# In USB mode a frame is cut short when no byte of it arrives for this long.
USB_FRAME_TIMEOUT = 1.0
# A UART frame longer than this (escaped) can only be garbage.
UART_FRAME_MAX = 2 * 65536 + 16


def log(text):
    print('framed: ' + text, file=sys.stderr, flush=True)


def crc16(data):
    return binascii.crc_hqx(data, 0)


def escape(data):
    return data.replace(b'\x7c', b'\x7c\x00').replace(b'\x7e', b'\x7c\x7b')


def unescape(data):
    out = bytearray()
    i = 0
    while i < len(data):
        b = data[i]
        if b == ESCAPE:
            if i + 1 >= len(data) or data[i + 1] not in (0x7B, 0x00):
                return None
            out.append(FLAG if data[i + 1] == 0x7B else ESCAPE)
            i += 2
        else:
            out.append(b)
            i += 1
    return bytes(out)


class Line:
    def __init__(self, fd_in, fd_out):
        self.fd_in = fd_in
        self.fd_out = fd_out
        self.data = b''
        self.eof = False

    def fill(self, timeout=None):
        # Reads what is there into self.data; False on timeout or end of file.
        while not self.eof:
            ready, _, _ = select.select([self.fd_in], [], [], timeout)
            if not ready:
                return False
            try:
                chunk = os.read(self.fd_in, 65536)
            except BlockingIOError:
                continue
            except OSError as e:
                # A tty whose other side has gone answers EIO.
                if e.errno not in (errno.EIO, errno.ECONNRESET):
                    raise
                chunk = b''
            if not chunk:
                self.eof = True
                return False
            self.data += chunk
            return True
        return False

    def take(self, count, timeout=None):
        while len(self.data) < count:
            if not self.fill(timeout):
                break
        out, self.data = self.data[:count], self.data[count:]
        return out

    def discard(self, quiet=0.05):
        self.data = b''
        while self.fill(quiet):
            self.data = b''

    def write(self, data):
        view = memoryview(data)
        while view and not self.eof:
            try:
                view = view[os.write(self.fd_out, view):]
            except BlockingIOError:
                select.select([], [self.fd_out], [])
            except OSError as e:
                # The other side has gone: end as on end of file.
                if e.errno not in (errno.EPIPE, errno.EIO, errno.ECONNRESET):
                    raise
                self.eof = True


class Board:
    def __init__(self, line, usb, store, fail):
        self.line = line
        self.usb = usb
        self.mode = 'usb' if usb else 'uart'
        self.store = store
        self.fail = fail
        self.answered = None
        self.quiet = False
        self.file = None
        self.number = 0
        for name in os.listdir(store):
            match = re.fullmatch(r'(\d+)\.bin', name)
            if match:
                self.number = max(self.number, int(match.group(1)))

    def reply(self, code, payload=b''):
        body = code + len(payload).to_bytes(2, 'big') + payload
        body += crc16(body).to_bytes(2, 'big')
        if not self.usb:
            body = b'\x7e' + escape(body) + b'\x7e'
        self.line.write(body)

    def handshake(self):
        now = time.monotonic()
        if self.fail == 'handshake':
            answer, why = False, 'fail=handshake'
        elif self.answered is None:
            answer, why = True, ''
        else:
            answer, why = now - self.answered >= HANDSHAKE_REPEAT, 'answered already'
        if answer:
            self.reply(ACK, HANDSHAKE_USB if self.usb else HANDSHAKE_UART)
            self.answered = now
            self.quiet = False
            log('Handshake -> ACK enter_%sdownload' % ('usb_' if self.usb else ''))
        elif not self.quiet:
            log('Handshake not answered (%s)' % why)
            self.quiet = True

    def frame(self, frame):
        # frame is command, length, payload and CRC, without flags or escapes; None when
        # a UART frame held a bad escape.
        self.answered = None
        self.quiet = False
        if frame is None:
            log('frame with a bad escape -> NACK')
            return self.refuse()
        if len(frame) < 6:
            log('short frame of %d bytes -> NACK' % len(frame))
            return self.refuse()
        command = int.from_bytes(frame[0:2], 'big')
        length = int.from_bytes(frame[2:4], 'big')
        name = COMMANDS.get(command, 'command %04X' % command)
        if length != len(frame) - 6:
            log('%s: length field %d but %d payload bytes -> NACK' % (name, length, len(frame) - 6))
            return self.refuse()
        if crc16(frame[:-2]) != int.from_bytes(frame[-2:], 'big'):
            log('%s: %d bytes, bad CRC -> NACK' % (name, length))
            return self.refuse()
        payload = frame[4:-2]
        if command not in COMMANDS:
            log('%s: %d bytes, unknown -> NACK' % (name, length))
            return self.reply(NACK)
        if name == 'Complete':
            return self.complete(length)
        if self.fail == FAIL_OF_COMMAND[name]:
            log('%s: %d bytes -> NACK (fail=%s)' % (name, length, self.fail))
            return self.reply(NACK)
        handler = {
            'Connect': self.connect,
            'ModifyBaudRate': self.modify_baud_rate,
            'Start': self.start,
            'Continue': self.continue_,
            'Finish': self.finish,
            'Execute': self.execute,
        }[name]
        ok, note = handler(payload)
        self.reply(ACK if ok else NACK)
        log('%s: %d bytes%s -> %s' % (name, length, ', ' + note if note else '',
                                       'ACK' if ok else 'NACK'))
        if ok and name == 'ModifyBaudRate':
            self.set_speed(int.from_bytes(payload, 'big'))

    def refuse(self):
        if self.usb:
            # The frame's end is not known, so drop what is left of it.
            self.line.discard()
        self.reply(NACK)

    def connect(self, payload):
        return True, ''

    def modify_baud_rate(self, payload):
        if len(payload) != 4:
            return False, 'payload is not 4 bytes'
        return True, 'baud %d' % int.from_bytes(payload, 'big')

    def start(self, payload):
        if len(payload) < 4:
            return False, 'payload is under 4 bytes'
        where = payload[:-4]
        length = int.from_bytes(payload[-4:], 'big')
        self.file = {
            'where': '0x' + where.hex() if where else '-',
            'length': length,
            'data': bytearray(),
            'name': None,
        }
        note = 'address or id %s, length %d' % (self.file['where'], length)
        if self.usb and len(where) == 4:
            medium = MEDIA[where[3]] if where[3] < len(MEDIA) else 'medium %d' % where[3]
            note += ' (as IMG: id %d on %s)' % (where[1], medium)
        return True, note

    def continue_(self, payload):
        if self.file is None or self.file['name']:
            return False, 'no file started'
        self.file['data'] += payload
        return True, 'received %d of %d' % (len(self.file['data']), self.file['length'])

    def finish(self, payload):
        if self.file is None:
            return False, 'no file started'
        if self.file['name']:
            return True, 'already stored as ' + self.file['name']
        while True:
            self.number += 1
            name = '%03d.bin' % self.number
            try:
                with open(os.path.join(self.store, name), 'xb') as out:
                    out.write(self.file['data'])
                break
            except FileExistsError:
                continue
        self.file['name'] = name
        with open(os.path.join(self.store, 'files.txt'), 'a') as out:
            out.write('%s %s %s %d %d\n' % (name, self.mode, self.file['where'],
                                            self.file['length'], len(self.file['data'])))
        return True, 'stored %s, %d of %d bytes' % (name, len(self.file['data']),
                                                     self.file['length'])

    def execute(self, payload):
        return True, 'address 0x' + payload.hex()

    def complete(self, length):
        if self.fail == 'complete':
            status = 1
        elif self.file is not None and len(self.file['data']) == self.file['length']:
            status = 0
        else:
            status = 3
        self.reply(ACK, status.to_bytes(4, 'big'))
        log('Complete: %d bytes -> ACK status %d%s'
            % (length, status, ' (fail=complete)' if self.fail == 'complete' else ''))

    def set_speed(self, baud):
        if not os.isatty(self.line.fd_in):
            return
        speed = getattr(termios, 'B%d' % baud, None)
        if speed is None:
            log('baud %d has no termios speed, line speed unchanged' % baud)
            return
        try:
            attrs = termios.tcgetattr(self.line.fd_in)
            attrs[4] = attrs[5] = speed
            # TCSADRAIN lets the ACK leave at the old speed first.
            termios.tcsetattr(self.line.fd_in, termios.TCSADRAIN, attrs)
            log('line speed set to %d' % baud)
        except (termios.error, OSError) as e:
            log('line speed not set to %d: %s' % (baud, e))

    def serve_uart(self):
        flags = 0
        inside = False
        raw = bytearray()
        while self.line.fill():
            data, self.line.data = self.line.data, b''
            for b in data:
                if inside:
                    if b == FLAG:
                        inside = False
                        self.frame(unescape(raw))
                    elif len(raw) < UART_FRAME_MAX:
                        raw.append(b)
                elif b == FLAG:
                    flags += 1
                    if flags == 3:
                        flags = 0
                        self.handshake()
                elif flags:
                    flags = 0
                    inside = True
                    raw = bytearray([b])

    def serve_usb(self):
        flags = 0
        while True:
            first = self.line.take(1)
            if not first:
                return
            if first[0] == FLAG:
                flags += 1
                if flags == 3:
                    flags = 0
                    self.handshake()
                continue
            flags = 0
            header = first + self.line.take(3, USB_FRAME_TIMEOUT)
            frame = header
            whole = False
            if len(header) == 4:
                length = int.from_bytes(header[2:4], 'big')
                frame += self.line.take(length + 2, USB_FRAME_TIMEOUT)
                whole = len(frame) == length + 6
            if self.line.eof and not whole:
                return
            self.frame(frame)


def run(fd_in, fd_out, usb, store, fail):
    if fail and fail not in FAIL_NAMES:
        raise ValueError('unknown fail step %r, not one of %s' % (fail, ', '.join(FAIL_NAMES)))
    board = Board(Line(fd_in, fd_out), usb, store, fail)
    log('serving the %s download protocol, files in %s%s'
        % ('USB' if usb else 'UART', store, ', failing ' + fail if fail else ''))
    if usb:
        board.serve_usb()
    else:
        board.serve_uart()
    log('serial line closed')
